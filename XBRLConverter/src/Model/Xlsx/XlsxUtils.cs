/*
 * Provides NPOI helpers that read any cell as text and create two bordered cell styles. Formula
 * cells are read through their cached result type, so the text shows the last computed value
 * rather than the formula.
 */
using System;

namespace XBRLConverter.Model.Xlsx
{
    class XlsxUtils
    {
        private static readonly NPOI.SS.UserModel.DataFormatter formatter = new NPOI.SS.UserModel.DataFormatter();
        public static String GetCellStringValue(NPOI.SS.UserModel.ICell cell)
        {
            // A missing cell reads as an empty string, not null.
            if (cell == null)
                return "";
            string value;
            NPOI.SS.UserModel.CellType type = cell.CellType == NPOI.SS.UserModel.CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            // Booleans become lowercase "true" or "false"; every other non-numeric type is read
            // through StringCellValue.
            if (type == NPOI.SS.UserModel.CellType.Boolean)
                value = cell.BooleanCellValue ? "true" : "false";
            else if (type != NPOI.SS.UserModel.CellType.Numeric)
                value = cell.StringCellValue;
            else
            {
                // Date-formatted numbers are serial dates, so they are converted with FromOADate
                // and written as yyyy-MM-dd, which drops any time part. Other numbers go through
                // NumberToTextConverter to get Excel-style number text.
                if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(cell))
                {
                    value = DateTime.FromOADate(cell.NumericCellValue).ToString("yyyy-MM-dd");
                }
                else
                {
                    value = NPOI.SS.Util.NumberToTextConverter.ToText(cell.NumericCellValue);
                }
            }
            return value;
        }
        /// <summary>
        /// Each call adds a new style and font to the given workbook: hair borders on all sides,
        /// wrapped text, top alignment, a solid 25% grey fill and 10-point black non-italic Arial.
        /// The font weight is not set here.
        /// </summary>
        public static NPOI.SS.UserModel.ICellStyle CreateBoldStyle(NPOI.XSSF.UserModel.XSSFWorkbook workbook)
        {
            NPOI.SS.UserModel.ICellStyle cellStyle = workbook.CreateCellStyle();
            cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Top;
            cellStyle.FillForegroundColor = NPOI.SS.UserModel.IndexedColors.Grey25Percent.Index;
            cellStyle.FillPattern = NPOI.SS.UserModel.FillPattern.SolidForeground;

            NPOI.SS.UserModel.IFont font = workbook.CreateFont();
            font.FontHeightInPoints = 10;
            font.FontName = "Arial";
            font.Color = NPOI.SS.UserModel.IndexedColors.Black.Index;
            font.IsItalic = false;
            cellStyle.SetFont(font);

            return cellStyle;
        }
        /// <summary>
        /// Uses the same borders, wrapping and alignment as CreateBoldStyle but sets no fill or
        /// font; each call adds another style to the workbook.
        /// </summary>
        public static NPOI.SS.UserModel.ICellStyle CreateBorderedStyle(NPOI.XSSF.UserModel.XSSFWorkbook workbook)
        {
            NPOI.SS.UserModel.ICellStyle cellStyle = workbook.CreateCellStyle();
            cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Top;

            return cellStyle;
        }
    }
}
