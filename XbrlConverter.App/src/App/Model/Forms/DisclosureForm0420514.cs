namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Ипотечные покрытия (Отчеты типа ДОГ)
    /// </summary>
    public class DisclosureForm0420514 : DisclosureFormOpenAxis
    {
        /// <summary>Наиментование отчетной формы</summary>
        public override string Label
        {
            get { return "0420514"; }
        }

        /// <summary>Код отчетной формы</summary>
        public override string Code
        {
            get { return "0420514"; }
        }
    }
}
