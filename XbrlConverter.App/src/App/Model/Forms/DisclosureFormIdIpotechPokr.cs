using System.Xml;

namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Отчет с осью DIM-INT (IDIpotechPokr)
    /// </summary>
    public class DisclosureFormIdIpotechPokr : DisclosureFormOpenAxis
    {
        /// <summary>
        /// The axis used by form 0420525.
        /// </summary>
        private readonly XmlQualifiedName axisQname = new XmlQualifiedName("IDIpotechPokrTaxis", "http://www.cbr.ru/xbrl/udr/dim/dim-int");

        /// <summary>
        /// Наименование оси измерения
        /// </summary>
        public override string AxisLabel
        {
            get { return "Идентификатор ипотечного покрытия"; }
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
