/*
 * Bundles the open file stream, the NPOI XSSF workbook and sheet, and the cell styles for header,
 * text and numeric cells, so that streaming export code can pass them around as one object.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.IO;

namespace XbrlConverter.Export
{
    public class SpreadsheetStreamingSettings
    {
        /// <summary>
        /// Nothing in this class opens or closes the stream; whoever sets it must dispose it.
        /// </summary>
        public FileStream FileStream { get; set; }
        public XSSFWorkbook WorkbookExporter { get; set; }
        public ISheet WorksheetExporter { get; set; }
        public ICellStyle HeaderRowCellFormat { get; set; }
        public ICellStyle TableRowNumberCellFormat { get; set; }
        public ICellStyle TableRowTextCellFormat { get; set; }
        public ICellStyle TableRowValueFactCellFormat { get; set; }
        public ICellStyle TableRowValueFactCellDecimalFormat { get; set; }
        public ICellStyle TableRowValueFactCellIntegerFormat { get; set; }
        public ICellStyle TableRowValueFactCellLongNumberFormat { get; set; }
        



    }
}
