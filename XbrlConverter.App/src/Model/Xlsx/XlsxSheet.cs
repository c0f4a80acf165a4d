/*
 * Reads a report sheet back into a model. The label comes from cell A2 and the role id from A3,
 * followed by a left-to-right chain of tables that starts at row 5. A table starts at a cell whose
 * text begins with "T=", and its width ends at the first cell in that row that starts with "Z=".
 * Its height runs down until a row is missing or empty across the table's columns. Tables are
 * scanned only when a role id was found, and cell objects are put into an XlsxTable grid.
 */
using NPOI.SS;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;

namespace XbrlConverter.Model.Xlsx
{
    /// <summary>
    /// Ячейки листа
    /// </summary>
    public class XlsxSheet
    {
        public string Label { get; set; }
        public string Role { get; set; }
        public IList<XlsxTable> Tables { get; set; } = new List<XlsxTable>();

        public XlsxSheet(XSSFSheet sheet)
        {
            Label = GetSheetTableLabel(sheet);
            Role = GetSheetRoleSystemId(sheet);
            // Without a role id the sheet is not scanned for tables, and Tables stays empty.
            if (!string.IsNullOrEmpty(Role))
            {
                int nextTableX = 0;
                const int tableY = 4;
                XlsxTable t;
                do
                {
                    t = GetTable(sheet, nextTableX, tableY);
                    if (t != null)
                    {
                        Tables.Add(t);
                        // Skips the table width plus one gap column: a table at columns 0..4
                        // (LengthX 5) makes the next search start at column 6.
                        nextTableX += 1 + t.LengthX;
                    }
                } while (t != null);
            }
        }

        /// <summary>
        /// Получить id роли отчета, нацисанный во второй строке первой ячейки
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        private string GetSheetRoleSystemId(ISheet sheet)
        {
            // Zero-based indexes: row 2, cell 0 is A3 in Excel terms.
            const int ROW = 2;
            const int CELL = 0;
            IRow row = sheet.GetRow(ROW);
            if (row == null)
            {
                return null;
            }
            ICell cell = row.GetCell(CELL);
            if (cell == null)
            {
                return null;
            }
            return XlsxUtils.GetCellStringValue(cell);
        }

        /// <summary>
        /// Получить название листа, на пересечении первой строки и первого столбца
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        private string GetSheetTableLabel(ISheet sheet)
        {
            // Zero-based indexes: row 1, cell 0 is A2 in Excel terms.
            const int ROW = 1;
            const int CELL = 0;
            IRow row = sheet.GetRow(ROW);
            if (row == null)
            {
                return null;
            }
            ICell cell = row.GetCell(CELL);
            if (cell == null)
            {
                return null;
            }
            return XlsxUtils.GetCellStringValue(cell);
        }

        /// <summary>
        /// Проверить клетку, если является первой клеткой таблицы.
        /// Значение первой клетки начинается с "T=".
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="startXIdx"></param>
        /// <param name="startYIdx"></param>
        /// <returns></returns>
        private XlsxTable GetTable(ISheet sheet, int startXIdx = 0, int startYIdx = 4)
        {
            IRow firstRow = sheet.GetRow(startYIdx);
            if (firstRow == null)
            {
                return null;
            }
            ICell firstCell = firstRow.GetCell(startXIdx);
            if (firstCell == null)
            {
                return null;
            }
            // Only text starting with T= begins a table; any other text in the start cell means
            // there is no table here.
            if (!XlsxUtils.GetCellStringValue(firstCell).StartsWith("T="))
            {
                return null;
            }

            // Определим координаты края по значениям "T=" и "Z="
            int finishXidx = -1;
            int finishYidx = -1;
            // Walks right along the start row. A missing cell before the Z= cell means no table,
            // so with T= in A5 and Z= in E5, cells B5 to D5 must all exist.
            for (int i = startXIdx; i < SpreadsheetVersion.EXCEL2007.MaxColumns; i++)
            {
                IRow row = sheet.GetRow(startYIdx);
                ICell cell = row.GetCell(i);
                if (cell == null)
                {
                    return null;
                }
                if (XlsxUtils.GetCellStringValue(cell).StartsWith("Z="))
                {
                    finishXidx = i;
                    break;
                }
            }
            if (finishXidx == -1)
            {
                return null;
            }

            // Inclusive width: a start at column 0 and Z= at column 4 give lengthX 5.
            int lengthX = finishXidx - startXIdx + 1;

            // A row counts as empty when every cell in the table's columns is missing or has empty
            // text. The first missing or empty row ends the table, so a table cannot contain blank
            // rows. The first row holds the T= cell, so the table is at least one row high.
            for (int i = startYIdx; i < SpreadsheetVersion.EXCEL2007.MaxRows; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row == null)
                {
                    finishYidx = i - 1;
                    break;
                }
                bool allCellEmpty = true;
                for (int j = startXIdx; j < startXIdx + lengthX; j++)
                {
                    ICell c = row.GetCell(j);
                    if (c != null && !string.IsNullOrEmpty(XlsxUtils.GetCellStringValue(c)))
                    {
                        allCellEmpty = false;
                        break;
                    }
                }
                if (allCellEmpty == true)
                {
                    finishYidx = i - 1;
                    break;
                }
            }
            // Reached only when the scan hits the sheet's row limit without finding an end row.
            if (finishYidx == -1)
            {
                return null;
            }

            // Inclusive height: rows 4..9 give lengthY 6.
            int lengthY = finishYidx - startYIdx + 1;

            // Собрать ячейки листа в объект модели
            XlsxTable model = new XlsxTable(lengthX, lengthY);
            // Cells are stored as [column, row] relative to the T= cell. Cells missing from the
            // sheet stay null in the array.
            for (int j = 0; j < lengthY; j++)
            {
                IRow row = sheet.GetRow(j + startYIdx);
                for (int i = 0; i < lengthX; i++)
                {
                    ICell cell = row.GetCell(i + startXIdx);
                    model.Cells[i, j] = cell;
                }
            }
            return model;
        }
    }
}
