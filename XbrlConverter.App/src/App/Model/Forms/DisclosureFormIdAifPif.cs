using System.Xml;

namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Отчет с осью DIM-INT (IdAifPifTaxis)
    /// </summary>
    public class DisclosureFormIdAifPif : DisclosureFormOpenAxis
    {
        /// <summary>
        /// All forms of this family share this axis of the dim-int namespace.
        /// </summary>
        private readonly XmlQualifiedName axisQname = new XmlQualifiedName("IdAifPifTaxis", "http://www.cbr.ru/xbrl/udr/dim/dim-int");

        /// <summary>
        /// Наименование оси измерения
        /// </summary>
        public override string AxisLabel
        {
            get { return "Идентификатор акционерного инвестиционного фонда, паевого инвестиционного фонда"; }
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
