namespace XbrlConverter.App.Model.Forms
{
    /// <summary>
    /// Отчеты АИФ и ПИФ
    /// </summary>
    public class DisclosureForm0420505 : DisclosureFormIdAifPif
    {
        /// <summary>Наиментование отчетной формы</summary>
        public override string Label
        {
            get { return "0420505"; }
        }

        /// <summary>Код отчетной формы</summary>
        public override string Code
        {
            get { return "0420505"; }
        }
    }
}
