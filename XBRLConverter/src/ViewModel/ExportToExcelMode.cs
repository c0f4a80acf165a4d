namespace XBRLConverter.ViewModel
{
    public enum ExportToExcelMode
    {
        /// <summary>
        /// Default equals zero, so an export mode that was never set reads as Default.
        /// </summary>
        Default,
        /// <summary>
        /// Выгрузка полным списком построчно.
        /// </summary>
        FullMode,
        /// <summary>
        /// С заданными параметрами
        /// </summary>
        SpecificMode,
    }

}
