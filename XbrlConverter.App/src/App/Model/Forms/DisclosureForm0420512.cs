using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Ипотечные покрытия (Отчеты типа ДОГ)
    /// </summary>
    public class DisclosureForm0420512 : DisclosureFormIdDog
    {
        /// <summary>Наиментование отчетной формы</summary>
        public override string Label
        {
            get { return "0420512"; }
        }

        /// <summary>Код отчетной формы</summary>
        public override string Code
        {
            get { return "0420512"; }
        }

        /// <summary>
        /// Возвращает, совместим ли текущий модуль с остальными модулями
        /// </summary>
        /// <param name="forms">Сравниваемые модули</param>
        public override bool IsCompatible(ICollection<DisclosureForm> forms)
        {
            // May share a set only with the open-axis forms 0420513 and 0420526.
            return !forms.Where(p => p != this && p is DisclosureFormOpenAxis && p.Code != "0420513" && p.Code != "0420526").Any();
        }
    }
}
