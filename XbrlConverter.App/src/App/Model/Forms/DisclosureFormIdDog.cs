using System.Xml;

namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Отчет с осью DIM-INT (ID_Dogovora_Taxis)
    /// </summary>
    public class DisclosureFormIdDog : DisclosureFormOpenAxis
    {
        /// <summary>
        /// The axis shared by forms 0420508, 0420509, 0420512, 0420513 and 0420526.
        /// </summary>
        private readonly XmlQualifiedName axisQname = new XmlQualifiedName("ID_Dogovora_Taxis", "http://www.cbr.ru/xbrl/udr/dim/dim-int");

        /// <summary>
        /// Наименование оси измерения
        /// </summary>
        public override string AxisLabel
        {
            get { return "Идентификатор договора"; }
        }

        /// <summary>
        /// QName оси
        /// </summary>
        public override XmlQualifiedName AxisQname
        {
            get { return axisQname; }
        }
    }
}
