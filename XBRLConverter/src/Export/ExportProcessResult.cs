/*
 * Carries one export step's outcome and message, plus the row index and key that a controller
 * reports.
 */
namespace XBRLConverter.Export
{
    public class ExportProcessResult
    {
        public ExportProcessResultType Result { get; set; }
        public string Message { get; set; }
        public int RowIndex { get; set; }
        public string ExportKey { get; set; }
    }
}
