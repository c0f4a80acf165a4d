using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Отчетная форма с осью измерения
    /// </summary>
    public abstract class DisclosureFormOpenAxis : DisclosureForm
    {
        /// <summary>
        /// Placeholder axis for open-axis forms with no own axis, such as 0420514; its namespace is
        /// local to this tool.
        /// </summary>
        static readonly XmlQualifiedName emptyAxisQname = new XmlQualifiedName("emptyAxis", "http://XbrlConverter");

        /// <summary>
        /// QName пустой оси
        /// </summary>
        public static XmlQualifiedName EmptyAxisQname => emptyAxisQname;

        /// <summary>
        /// Наименование оси измерения
        /// </summary>
        public virtual string AxisLabel => "";

        /// <summary>
        /// QName оси
        /// </summary>
        public virtual XmlQualifiedName AxisQname => EmptyAxisQname;

        /// <summary>
        /// Возвращает, совместим ли текущий модуль с остальными модулями
        /// </summary>
        /// <param name="forms">Сравниваемые модули</param>
        public override bool IsCompatible(ICollection<DisclosureForm> forms)
        {
            // By default an open-axis form may not share a set with any other open-axis form;
            // forms without an axis do not count.
            return !forms.Where(p => p != this && p is DisclosureFormOpenAxis).Any();
        }
    }
}
