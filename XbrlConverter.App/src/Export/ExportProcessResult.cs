namespace XbrlConverter.Export
{
    /// <summary>
    /// Outcome of exporting one row, with its row index for error reporting.
    /// </summary>
    public class ExportProcessResult
    {
        public ExportProcessResultType Result { get; set; }
        public string? Message { get; set; }
        public int RowIndex { get; set; }
        /// <summary>
        /// ключ экпорта - для порядка выгрузки в отчете
        // Label, id, name, periodstart, periodend, full-role
        /// </summary>
        public string ExportKey { get; set; }
    }
}
