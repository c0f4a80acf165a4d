namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Покрытые облигации
    /// </summary>
    public class DisclosureForm0420525 : DisclosureFormIdIpotechPokr
    {
        /// <summary>Наиментование отчетной формы</summary>
        public override string Label
        {
            get { return "0420525"; }
        }

        /// <summary>Код отчетной формы</summary>
        public override string Code
        {
            get { return "0420525"; }
        }
    }
}
