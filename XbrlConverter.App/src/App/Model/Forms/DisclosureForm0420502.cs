using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Отчеты АИФ и ПИФ
    /// </summary>
    public class DisclosureForm0420502 : DisclosureFormIdAifPif
    {
        /// <summary>Наиментование отчетной формы</summary>
        public override string Label
        {
            get { return "0420502"; }
        }

        /// <summary>Код отчетной формы</summary>
        public override string Code
        {
            get { return "0420502"; }
        }

        /// <summary>
        /// Возвращает, совместим ли текущий модуль с остальными модулями
        /// </summary>
        /// <param name="forms">Сравниваемые модули</param>
        public override bool IsCompatible(ICollection<DisclosureForm> forms)
        {
            // Besides itself, only 0420503 may be another open-axis form in the same set.
            return !forms.Where(p => p != this && p is DisclosureFormOpenAxis && p.Code != "0420503").Any();
        }
    }
}
