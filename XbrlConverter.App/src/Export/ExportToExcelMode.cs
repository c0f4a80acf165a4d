namespace XbrlConverter.Export
{
    /// <summary>
    /// Различные варианты экспорта в excel:
    /// 1. Полный экспорт
    /// 2. Частичный экспорт
    /// </summary>
    public enum ExportToExcelMode
    {
        /// <summary>
        /// Default is 0 and is a value of its own, apart from FullMode and SpecificMode, so an
        /// unassigned mode reads as Default.
        /// </summary>
        Default,
        FullMode,
        SpecificMode
    }
}
