/*
 * Holds what the streaming spreadsheet writer needs for one output file: the FileStream, the
 * Telerik workbook and worksheet exporters, and the cell formats for the header row and for the
 * number, text and fact cells of table rows. Also declares the two file exceptions that
 * ProcessExportToExcel rethrows instead of turning them into an Error result.
 */
using System.IO;
using Telerik.Documents.SpreadsheetStreaming;

namespace XBRLConverter.Export
{
    public class SpreadsheetStreamingSettings
    {
        public FileStream FileStream { get; set; }

        public IWorkbookExporter WorkbookExporter { get; set; }
        public IWorksheetExporter WorksheetExporter { get; set; }
        public SpreadCellFormat HeaderRowCellFormat { get; set; }
        public SpreadCellFormat TableRowNumberCellFormat { get; set; }
        public SpreadCellFormat TableRowTextCellFormat { get; set; }
        public SpreadCellFormat TableRowValueFactCellFormat { get; set; }
    }

    public class ExportToExcelErrorWhenDeletingFileException : System.Exception
    {
        public string FileName { get; private set; }
        public ExportToExcelErrorWhenDeletingFileException(string fileName, System.Exception e)
            : base("Ошибка удаления файла " + fileName, e)
        {
            FileName = fileName;
        }
    }

    public class ExportToExcelFileExistsException : System.Exception
    {
        public string FileName { get; private set; }
        /// <summary>
        /// Keeps only the file name; no message is passed to the base exception.
        /// </summary>
        public ExportToExcelFileExistsException(string fileName)
        {
            FileName = fileName;
        }
    }
}
