using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace XbrlConverter.Model.Xlsx
{
    class XlsxUtils
    {
        private static DataFormatter formatter = new DataFormatter(new System.Globalization.CultureInfo("") { NumberFormat = Utility.NumberFormatInfoDecSep });

        public static string GetCellStringValue(ICell cell)
        {
            // A missing cell reads as an empty string rather than failing.
            if (cell is null)
            {
                return "";
            }
            string value;
            // A formula cell is read by its cached result; boolean cells read as true or false and
            // other non-numeric cells as text.
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            if (type == CellType.Boolean)
            {
                value = cell.BooleanCellValue ? "true" : "false";
            } else if (type != CellType.Numeric)
            {
                value = cell.StringCellValue;
            } else if (DateUtil.IsCellDateFormatted(cell))
            {
                // Date-formatted numbers are converted from OLE Automation serial days, e.g. 45000
                // becomes 2023-03-15, giving one fixed format regardless of the cell's own format.
                value = DateTime.FromOADate(cell.NumericCellValue).ToString("yyyy-MM-dd");
            } else {
                // Other numbers use the cell's display format so the text matches what the sheet
                // shows, written as the program writes numbers (NBSP groups, '.' decimal point)
                // whatever the machine's locale, so a table cell reads it back.
                value = cell.CellType == CellType.Formula
                    ? XlsxUtils.formatter.FormatRawCellContents(cell.NumericCellValue, cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString())
                    : XlsxUtils.formatter.FormatCellValue(cell);
            }
            return value;
        }

        /// <summary>
        /// Grey-filled, hair-bordered, wrapped, top-aligned style with a 10 pt black Arial font;
        /// each call adds a new style and font to the workbook.
        /// </summary>
        public static ICellStyle CreateBoldStyle(XSSFWorkbook workbook)
        {
            // Create a new cell style
            var style = workbook.CreateCellStyle();

            // Set the borders
            style.BorderBottom = BorderStyle.Hair;
            style.BorderTop = BorderStyle.Hair;
            style.BorderRight = BorderStyle.Hair;
            style.BorderLeft = BorderStyle.Hair;
            
            style.WrapText = true;

            // Set the vertical alignment
            style.VerticalAlignment = VerticalAlignment.Top;

            // The fill colour only shows because the pattern below is solid foreground.
            style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            style.FillPattern = FillPattern.SolidForeground;

            // Set the font
            IFont boldFont = workbook.CreateFont();
            boldFont.FontHeightInPoints = 10;
            boldFont.FontName = "Arial";
            boldFont.Color = IndexedColors.Black.Index;
            boldFont.IsItalic = false;
            style.SetFont(boldFont);

            return style;
        }

        /// <summary>
        /// Same borders, wrapping and alignment as the bold style, with no fill or font change.
        /// </summary>
        public static ICellStyle CreateBorderedStyle(XSSFWorkbook workbook)
        {
            // Create a new cell style
            var style = workbook.CreateCellStyle();

            // Set the borders
            style.BorderBottom = BorderStyle.Hair;
            style.BorderTop = BorderStyle.Hair;
            style.BorderRight = BorderStyle.Hair;
            style.BorderLeft = BorderStyle.Hair;

            style.WrapText = true;

            // Set the vertical alignment
            style.VerticalAlignment = VerticalAlignment.Top;

            return style;
        }
    }
}
