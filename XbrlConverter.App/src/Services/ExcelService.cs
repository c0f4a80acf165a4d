/*
 * Writes lists of string rows or attributed objects to .xlsx workbooks with NPOI.
 * ExcelTabAttribute supplies the sheet name; ExcelColumnAttribute supplies header text, column
 * width and, through reflection, which properties to read. Each export method creates its two cell
 * styles once per workbook with createDefaultStyle and createHeaderStyle, then writes a header row
 * and one row per item, cutting text to 32767 characters and turning null into an empty string.
 * Three methods split large inputs across numbered files, and the generic ExportToXlsx splits them
 * across numbered sheets of a single file. GetNestedTable flattens a nested list into header
 * attributes and string rows, and setRegionBorder outlines the merged parent cells placed beside
 * them.
 */
using Avalonia.Controls;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Holds no fields, so no state carries over between calls; every export builds and writes its
    /// own workbook and stream.
    /// </summary>
    public class ExcelService : IExcelService
    {
        /// <summary>
        /// Cell styles belong to one workbook, so this must be called with the workbook that will
        /// use the style. Callers create it once and share it across every data cell, which keeps
        /// the workbook's style count fixed instead of growing by one per cell. Hair borders
        /// outline each cell, and wrapping with top alignment lets long text grow downward while
        /// staying aligned with its row neighbours.
        /// </summary>
        public ICellStyle createDefaultStyle(XSSFWorkbook workbook)
        {
            ICellStyle cellStyle = workbook.CreateCellStyle();
            cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Hair;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = VerticalAlignment.Top;
            return cellStyle;
        }

        /// <summary>
        /// Same rule as createDefaultStyle: create it per workbook and share it among header cells.
        /// It differs only in thin borders and a bold font. The font is also created on the
        /// workbook, so each call adds one font to that workbook.
        /// </summary>
        public ICellStyle createHeaderStyle(XSSFWorkbook workbook)
        {
            ICellStyle cellStyle = workbook.CreateCellStyle();
            cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = VerticalAlignment.Top;
            IFont font = workbook.CreateFont();
            font.IsBold = true;
            cellStyle.SetFont(font);
            return cellStyle;
        }

        /// <summary>
        /// Exports pre-formatted string rows whose columns are described by fieldsAttrs. Cell j of
        /// each row is read by position, so every row must hold at least fieldsAttrs.Count entries.
        /// With no column attributes, or an empty data list, no file is created, because the loop
        /// below never runs.
        /// </summary>
        public void ExportToXlsx(string fileName, List<List<string>> data, ExcelTabAttribute tabAttr, List<ExcelColumnAttribute> fieldsAttrs)
        {
            if (fieldsAttrs.Count > 0)
            {
                // iRow counts rows already exported; iFile numbers the output files. The first
                // file keeps fileName unchanged, and later files get an _1, _2 suffix before the
                // extension.
                int iRow = 0;
                int iFile = 0;
                string _fileName = fileName;
                while (iRow < data.Count)
                {
                    if (iFile > 0)
                    {
                        // Example: for C:\out\report.xlsx, the second pass writes
                        // C:\out\report_1.xlsx and the third writes C:\out\report_2.xlsx.
                        _fileName = Path.Combine(Path.GetDirectoryName(fileName),
                            $"{Path.GetFileNameWithoutExtension(fileName)}_{iFile}{Path.GetExtension(fileName)}");
                    }
                    iFile++;
                    List<List<string>> dataForExport;
                    // An xlsx sheet holds at most 1,048,576 rows. Below 1048575 data rows,
                    // everything fits in one sheet together with the header, so the whole list is
                    // exported in one pass and iRow jumps to the end.
                    if (data.Count < 1048575)
                    {
                        dataForExport = data;
                        iRow = data.Count;
                    }
                    else
                    {
                        // Larger inputs are cut into chunks of at most 1,000,000 rows, one per
                        // file. Example: 2,500,000 rows give three files holding 1,000,000,
                        // 1,000,000 and 500,000 rows.
                        int count = Math.Min(1000000, data.Count - iRow);
                        dataForExport = data.GetRange(iRow, count);
                        iRow += count;
                    }
                    using (Stream fs = new FileStream(_fileName, FileMode.Create, FileAccess.Write))
                    {
                        using (XSSFWorkbook workbook = new XSSFWorkbook())
                        {
                            // A null tab attribute or null label falls back to the fixed default
                            // sheet name.
                            ISheet sheet1 = workbook.CreateSheet(tabAttr?.Label ?? "Лист 1");
                            ICellStyle defaultStyle = createDefaultStyle(workbook);
                            ICellStyle headerStyle = createHeaderStyle(workbook);
                            bool createHeader = false;
                            for (int j = 0; j < fieldsAttrs.Count; j++)
                            {
                                // t is the sheet's width units per pixel for this column, so the
                                // attribute's Width is taken as pixels and converted. Example: if
                                // a column reports 2048 units over 56 pixels, t is about 36.6, and
                                // a Width of 100 becomes 3657 units.
                                float t = (float)sheet1.GetColumnWidth(j) / (float)sheet1.GetColumnWidthInPixels(j);
                                int width =
                                (int)(fieldsAttrs[j].Width * t);
                                sheet1.SetColumnWidth(j, width);
                                // The header row is written only when at least one column has a
                                // non-empty header. Otherwise row 0 stays empty, because data
                                // still starts at row 1.
                                if (!createHeader && !string.IsNullOrEmpty(fieldsAttrs[j].Header))
                                {
                                    createHeader = true;
                                }
                            }
                            if (createHeader)
                            {
                                IRow rowHeader = sheet1.CreateRow(0);
                                for (var j = 0; j < fieldsAttrs.Count; j++)
                                {
                                    string val = fieldsAttrs[j].Header;
                                    // 32767 characters is the largest text an xlsx cell can hold,
                                    // so longer values are cut rather than rejected.
                                    if (val?.Length > 32767)
                                    {
                                        val = val.Substring(0, 32767);
                                    }
                                    if (string.IsNullOrEmpty(val))
                                    {
                                        val = string.Empty;
                                    }
                                    ICell cell = rowHeader.CreateCell(j);
                                    cell.SetCellValue(val);
                                    cell.CellStyle = headerStyle;
                                }
                            }
                            // Data always starts on row 1 so that row 0 stays reserved for the
                            // header, even when no header is written.
                            int i = 1;
                            foreach (List<string> row in dataForExport)
                            {
                                IRow xlsRow = sheet1.CreateRow(i);
                                for (int j = 0; j < fieldsAttrs.Count; j++)
                                {
                                    // Only the first fieldsAttrs.Count entries of a row are
                                    // exported; any extra entries are ignored.
                                    string val = row[j];
                                    if (val?.Length > 32767)
                                    {
                                        val = val.Substring(0, 32767);
                                    }

                                    if (string.IsNullOrEmpty(val))
                                    {
                                        val = string.Empty;
                                    }

                                    ICell xlsCell = xlsRow.CreateCell(j);
                                    xlsCell.SetCellValue(val);
                                    xlsCell.CellStyle = defaultStyle;
                                }
                                i++;
                            }
                            // The workbook is serialized into the still-open file stream. The
                            // false argument leaves closing the stream to this method rather than
                            // to Write.
                            workbook.Write(fs, false);
                            fs.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as the string-row ExportToXlsx, but derives columns from the public
        /// properties of T that carry ExcelColumnAttribute, in the order GetProperties returns
        /// them. Properties without the attribute are not exported. The same file splitting
        /// applies: one file below 1048575 objects, otherwise files of up to 1,000,000 objects
        /// named with _1, _2 suffixes.
        /// </summary>
        public void ExportToXlsx1<T>(string fileName, List<T> data)
        {
            var type = typeof(T);
            // Inherited attributes count too, and only the first ExcelTabAttribute found is used.
            var tabAttr = type.GetCustomAttributes(typeof(ExcelTabAttribute), true).FirstOrDefault() as ExcelTabAttribute;
            var columnAttrs = new List<Tuple<PropertyInfo, ExcelColumnAttribute>>();
            foreach (PropertyInfo propInfo in type.GetProperties())
            {
                var columnAttr = propInfo.GetCustomAttributes(typeof(ExcelColumnAttribute), true).FirstOrDefault() as ExcelColumnAttribute;
                if (columnAttr != null)
                {
                    columnAttrs.Add(Tuple.Create(propInfo, columnAttr));
                }
            }
            // A type with no ExcelColumnAttribute properties produces no file at all.
            if (columnAttrs.Count > 0)
            {
                int iRow = 0;
                int iFile = 0;
                string _fileName = fileName;
                while (iRow < data.Count)
                {
                    if (iFile > 0)
                    {
                        _fileName = Path.Combine(Path.GetDirectoryName(fileName),
                            $"{Path.GetFileNameWithoutExtension(fileName)}_{iFile}{Path.GetExtension(fileName)}");
                    }
                    iFile++;
                    List<T> dataForExport;
                    if (data.Count < 1048575)
                    {
                        dataForExport = data;
                        iRow = data.Count;
                    }
                    else
                    {
                        int count = Math.Min(1000000, data.Count - iRow);
                        dataForExport = data.GetRange(iRow, count);
                        iRow += count;
                    }
                    using (Stream fs = new FileStream(_fileName, FileMode.Create, FileAccess.Write))
                    {
                        using (XSSFWorkbook workbook = new XSSFWorkbook())
                        {
                            ICellStyle defaultStyle = createDefaultStyle(workbook);
                            ICellStyle headerStyle = createHeaderStyle(workbook);
                            ISheet sheet1 = workbook.CreateSheet(tabAttr?.Label ?? "Лист 1");
                            bool createHeader = false;
                            for (int j = 0; j < columnAttrs.Count; j++)
                            {
                                // Converts the attribute's pixel width into the sheet's width
                                // units, with the same ratio trick as the string-row export.
                                float t = (float)sheet1.GetColumnWidth(j) / (float)sheet1.GetColumnWidthInPixels(j);
                                int width = (int)(columnAttrs[j].Item2.Width * t);
                                sheet1.SetColumnWidth(j, width);
                                if (!createHeader && !string.IsNullOrEmpty(columnAttrs[j].Item2.Header))
                                {
                                    createHeader = true;
                                }
                            }
                            if (createHeader)
                            {
                                IRow rowHeader = sheet1.CreateRow(0);
                                for (var j = 0; j < columnAttrs.Count; j++)
                                {
                                    string val = columnAttrs[j].Item2.Header;
                                    if (val?.Length > 32767)
                                    {
                                        val = val.Substring(0, 32767);
                                    }
                                    if (string.IsNullOrEmpty(val))
                                    {
                                        val = string.Empty;
                                    }
                                    ICell cell = rowHeader.CreateCell(j);
                                    cell.SetCellValue(val);
                                    cell.CellStyle = headerStyle;
                                }
                            }
                            // Row 0 is kept for the optional header, so object rows begin at 1.
                            int i = 1;
                            foreach (T obj in dataForExport)
                            {
                                IRow row = sheet1.CreateRow(i);
                                for (int j = 0; j < columnAttrs.Count; j++)
                                {
                                    // Each cell holds the property's ToString text, so formatting
                                    // of numbers and dates follows the current culture and no
                                    // value is stored as a numeric cell.
                                    string val = columnAttrs[j].Item1.GetValue(obj, null)?.ToString();
                                    if (val?.Length > 32767)
                                    {
                                        val = val.Substring(0, 32767);
                                    }

                                    if (string.IsNullOrEmpty(val))
                                    {
                                        val = string.Empty;
                                    }

                                    ICell cell = row.CreateCell(j);
                                    cell.SetCellValue(val);
                                    cell.CellStyle = defaultStyle;
                                }
                                i++;
                            }
                            workbook.Write(fs, false);
                            fs.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports T objects like ExportToXlsx1, and under each object row it also writes every
        /// property marked ExcelNestedTabAttribute as a small table. Each such table is moved right
        /// by that attribute's Shift columns. The sheet is a single column of blocks: object row,
        /// then each nested table with its own header and rows. File splitting counts only
        /// top-level objects, not the nested rows written beneath them.
        /// </summary>
        public void ExportToXlsxNT<T>(string fileName, List<T> data)
        {
            Type type = typeof(T);
            var tabAttr = type.GetCustomAttributes(typeof(ExcelTabAttribute), true).FirstOrDefault() as ExcelTabAttribute;
            var columnAttrs = new List<Tuple<PropertyInfo, ExcelColumnAttribute>>();
            foreach (System.Reflection.PropertyInfo propInfo in type.GetProperties())
            {
                var columnAttr = propInfo.GetCustomAttributes(typeof(ExcelColumnAttribute), true).FirstOrDefault() as ExcelColumnAttribute;
                if (columnAttr != null)
                {
                    columnAttrs.Add(Tuple.Create(propInfo, columnAttr));
                }
            }
            // Unlike the generic ExportToXlsx, every nested-tab property is collected here, not
            // just the first.
            var nestedTabsAttrs = new List<Tuple<PropertyInfo, ExcelNestedTabAttribute>>();
            foreach (System.Reflection.PropertyInfo propInfo in type.GetProperties())
            {
                var nestedTabAttr = propInfo.GetCustomAttributes(typeof(ExcelNestedTabAttribute), true).FirstOrDefault() as ExcelNestedTabAttribute;
                if (nestedTabAttr != null)
                {
                    nestedTabsAttrs.Add(Tuple.Create(propInfo, nestedTabAttr));
                }
            }

            if (columnAttrs.Count > 0)
            {
                int iRow = 0;
                int iFile = 0;
                string _fileName = fileName;
                while (iRow < data.Count)
                {
                    if (iFile > 0)
                    {
                        _fileName = Path.Combine(Path.GetDirectoryName(fileName),
                            $"{Path.GetFileNameWithoutExtension(fileName)}_{iFile}{Path.GetExtension(fileName)}");
                    }
                    iFile++;
                    List<T> dataForExport;
                    if (data.Count < 1048575)
                    {
                        dataForExport = data;
                        iRow = data.Count;
                    }
                    else
                    {
                        int count = Math.Min(1000000, data.Count - iRow);
                        dataForExport = data.GetRange(iRow, count);
                        iRow += count;
                    }
                    using (Stream fs = new FileStream(_fileName, FileMode.Create, FileAccess.Write))
                    {
                        using (XSSFWorkbook workbook = new XSSFWorkbook())
                        {
                            ICellStyle defaultStyle = createDefaultStyle(workbook);
                            ICellStyle headerStyle = createHeaderStyle(workbook);
                            ISheet sheet1 = workbook.CreateSheet(tabAttr?.Label ?? "Лист 1");
                            bool createHeader = false;
                            for (int j = 0; j < columnAttrs.Count; j++)
                            {
                                float t = (float)sheet1.GetColumnWidth(j) / (float)sheet1.GetColumnWidthInPixels(j);
                                int width = (int)(columnAttrs[j].Item2.Width * t);
                                sheet1.SetColumnWidth(j, width);
                                if (!createHeader && !string.IsNullOrEmpty(columnAttrs[j].Item2.Header))
                                {
                                    createHeader = true;
                                }
                            }
                            // iRow2 is the next free sheet row, and it advances with every header,
                            // object and nested row. first marks that nested output has been
                            // written, so the main header must be repeated before the next object.
                            var iRow2 = 0;
                            var first = false;
                            foreach (T obj in dataForExport)
                            {
                                // The main header appears above the first object. It appears again
                                // before each later object whenever the type has at least one
                                // nested-tab property, because first is set for every nested
                                // property even when its list is null or empty.
                                if (createHeader && (iRow2 == 0 || first))
                                {
                                    IRow rowHeader = sheet1.CreateRow(iRow2);
                                    for (var i = 0; i < columnAttrs.Count; i++)
                                    {
                                        string val = columnAttrs[i].Item2.Header;
                                        if (val?.Length > 32767)
                                        {
                                            val = val.Substring(0, 32767);
                                        }

                                        if (string.IsNullOrEmpty(val))
                                        {
                                            val = string.Empty;
                                        }

                                        ICell cell = rowHeader.CreateCell(i);
                                        cell.SetCellValue(val);
                                        cell.CellStyle = headerStyle;
                                    }
                                    iRow2++;
                                    first = false;
                                }
                                IRow row = sheet1.CreateRow(iRow2);
                                for (int c = 0; c < columnAttrs.Count; c++)
                                {
                                    string val = columnAttrs[c].Item1.GetValue(obj, null)?.ToString();
                                    if (val?.Length > 32767)
                                    {
                                        val = val.Substring(0, 32767);
                                    }

                                    if (string.IsNullOrEmpty(val))
                                    {
                                        val = string.Empty;
                                    }

                                    ICell cell = row.CreateCell(c);
                                    cell.SetCellValue(val);
                                    cell.CellStyle = defaultStyle;
                                }
                                iRow2++;
                                //Export nested data
                                for (var i = 0; i < nestedTabsAttrs.Count; i++)
                                {
                                    // Setting first here is what makes the next object start with
                                    // a repeated main header.
                                    first = true;
                                    var prop = nestedTabsAttrs[i].Item1;
                                    // Shift offsets the nested table's columns. Example: with
                                    // Shift 2, a nested table's first column lands in sheet column
                                    // C.
                                    var shift = nestedTabsAttrs[i].Item2.Shift;
                                    var val = prop.GetValue(obj, null);
                                    var headers = new List<ExcelColumnAttribute>();
                                    var rows = new List<List<string>>();
                                    // A null nested property leaves headers and rows empty, so
                                    // nothing is written for it.
                                    if (val != null)
                                    {
                                        GetNestedTable(val, out headers, out rows);
                                    }
                                    // The nested header row is written only when at least one
                                    // nested column has header text. Otherwise the nested rows
                                    // follow the object row directly.
                                    if (headers.Any(p => !string.IsNullOrEmpty(p.Header))) //Export nested headers
                                    {
                                        IRow rowHeader = sheet1.CreateRow(iRow2);
                                        for (var c = 0; c < headers.Count; c++)
                                        {
                                            string val2 = headers[c]?.Header;
                                            if (val2?.Length > 32767)
                                            {
                                                val2 = val2.Substring(0, 32767);
                                            }

                                            if (string.IsNullOrEmpty(val2))
                                            {
                                                val2 = string.Empty;
                                            }

                                            ICell cell = rowHeader.CreateCell(c + shift);
                                            cell.SetCellValue(val2);
                                            cell.CellStyle = headerStyle;
                                            // Nested widths only ever grow a column: the new width
                                            // is applied only when it is larger than the current
                                            // one, so a narrow nested column cannot shrink a wider
                                            // main column.
                                            float t = (float)sheet1.GetColumnWidth(c) / (float)sheet1.GetColumnWidthInPixels(c);
                                            int width = (int)(headers[c].Width * t);
                                            if (width > sheet1.GetColumnWidth(c))
                                            {
                                                sheet1.SetColumnWidth(c, width);
                                            }
                                        }
                                        iRow2++;
                                    }

                                    for (var r = 0; r < rows.Count; r++) //Export nested rows
                                    {
                                        IRow row2 = sheet1.CreateRow(iRow2);
                                        List<string> cells2 = rows[r];
                                        for (var c = 0; c < headers.Count; c++)
                                        {
                                            // No null check is needed here, because GetNestedTable
                                            // already turned null property values into empty
                                            // strings.
                                            string val2 = cells2[c];
                                            if (val2.Length > 32767)
                                            {
                                                val2 = val2.Substring(0, 32767);
                                            }

                                            if (string.IsNullOrEmpty(val2))
                                            {
                                                val2 = string.Empty;
                                            }

                                            ICell cell = row2.CreateCell(c + shift);
                                            cell.SetCellValue(val2);
                                            cell.CellStyle = defaultStyle;
                                        }
                                        iRow2++;
                                    }
                                }
                            }

                            workbook.Write(fs, false);
                            fs.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes all objects into one file and spreads them over several sheets of at most
        /// 1,000,000 rows each, rather than over several files. The main columns come first. When T
        /// has an ExcelNestedTabAttribute property, its nested table sits to their right on the
        /// same rows, and the parent's cells are merged down over the nested rows. Unlike the other
        /// exports, the header row is always written, even when every header is empty.
        /// </summary>
        public void ExportToXlsx<T>(string fileName, List<T> data)
        {
            Type type = typeof(T);
            var tabAttr = type.GetCustomAttributes(typeof(ExcelTabAttribute), true).FirstOrDefault() as ExcelTabAttribute;
            var columnAttrs = new List<Tuple<PropertyInfo, ExcelColumnAttribute>>();
            foreach (System.Reflection.PropertyInfo propInfo in type.GetProperties())
            {
                var columnAttr = propInfo.GetCustomAttributes(typeof(ExcelColumnAttribute), true).FirstOrDefault() as ExcelColumnAttribute;
                if (columnAttr != null)
                {
                    columnAttrs.Add(Tuple.Create(propInfo, columnAttr));
                }
            }
            // Only the first property carrying ExcelNestedTabAttribute is used; any others are
            // ignored.
            Tuple<PropertyInfo, ExcelNestedTabAttribute> nestedTabAttr = null;
            foreach (System.Reflection.PropertyInfo propInfo in type.GetProperties())
            {
                var t = propInfo.GetCustomAttributes(typeof(ExcelNestedTabAttribute), true).FirstOrDefault() as ExcelNestedTabAttribute;
                if (t != null)
                {
                    nestedTabAttr = Tuple.Create(propInfo, t);
                    break;
                }
            }

            // The stream is opened before any data is checked, so an empty list still produces a
            // file: a workbook with no sheets.
            if (columnAttrs.Count > 0)
            {
                using Stream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                using XSSFWorkbook workbook = new XSSFWorkbook();
                ICellStyle defaultStyle = createDefaultStyle(workbook);
                ICellStyle headerStyle = createHeaderStyle(workbook);
                int iRow = 0;
                int iFile = 0;
                // Each pass fills one sheet, and the inner loop breaks when a sheet is full. iRow
                // then points at the first object not yet written, so the next pass continues from
                // there on a new sheet.
                while (iRow < data.Count)
                {
                    var tabName = tabAttr?.Label ?? "Лист";
                    // Excel limits sheet names to 31 characters, so the label is cut first.
                    if (tabName.Length > 31)
                    {
                        tabName = tabName.Substring(0, 31);
                    }
                    if (iFile > 0)
                    {
                        // Later sheets get a space and a number. The label is shortened to leave
                        // room for them, so the result still fits in 31 characters. Example: a
                        // 40-character label on the 13th sheet (iFile 12) is cut to 31 - 2 - 1 =
                        // 28 characters, and " 12" brings it back to 31. The first sheet keeps the
                        // label alone, so names run "Label", "Label 1", "Label 2".
                        tabName = tabName.Substring(0,
                            Math.Min(tabName.Length, 31 - iFile.ToString().Length -
                                                      1)); // need to cut label because excel can't handle labels loner than 31.
                        tabName = $"{tabName} {iFile}";
                    }
                    iFile++;
                    ISheet sheet1 = workbook.CreateSheet(tabName);
                    for (var j = 0; j < columnAttrs.Count; j++)
                    {
                        float t = (float)sheet1.GetColumnWidth(j) / (float)sheet1.GetColumnWidthInPixels(j);
                        int width = (int)(columnAttrs[j].Item2.Width * t);
                        sheet1.SetColumnWidth(j, width);
                    }
                    IRow rowHeader = sheet1.CreateRow(0);
                    for (var i = 0; i < columnAttrs.Count; i++)
                    {
                        string val = columnAttrs[i].Item2.Header;
                        if (val?.Length > 32767)
                        {
                            val = val.Substring(0, 32767);
                        }
                        if (string.IsNullOrEmpty(val))
                        {
                            val = string.Empty;
                        }

                        ICell cell = rowHeader.CreateCell(i);
                        cell.SetCellValue(val);
                        cell.CellStyle = headerStyle;
                    }
                    // Data starts below the header row on every sheet.
                    var iRow2 = 1;
                    for (var i1 = iRow; i1 < data.Count; i1++)
                    {
                        var obj = data[i1];
                        // export is reset for each object, so the nested header block below runs
                        // again for every object whose nested list is not null. Each run writes
                        // into the same header cells of row 0.
                        var export = false;
                        if (nestedTabAttr != null)
                        {
                            var nested = nestedTabAttr.Item1.GetValue(obj, null);
                            List<ExcelColumnAttribute> headers;
                            List<List<string>> rows;
                            if (nested != null)
                            {
                                // headers and rows are plain lists built from the nested
                                // collection; see GetNestedTable for how they are derived.
                                GetNestedTable(nested, out headers, out rows);
                            }
                            else
                            {
                                headers = new List<ExcelColumnAttribute>();
                                rows = new List<List<string>>();
                            }

                            if (nested != null && !export) //Export nested headers
                            {
                                export = true;
                                for (var c = 0; c < headers.Count; c++)
                                {
                                    string val2 = headers[c]?.Header;
                                    if (val2?.Length > 32767)
                                    {
                                        val2 = val2.Substring(0, 32767);
                                    }

                                    // Nested columns start right after the main columns. Example:
                                    // with 4 main columns, nested column 0 is sheet column 4
                                    // (column E).
                                    var column = columnAttrs.Count + c;
                                    if (string.IsNullOrEmpty(val2))
                                    {
                                        val2 = string.Empty;
                                    }

                                    ICell cell = rowHeader.CreateCell(column);
                                    cell.SetCellValue(val2);
                                    cell.CellStyle = headerStyle;
                                    float t = (float)sheet1.GetColumnWidth(column) / (float)sheet1.GetColumnWidthInPixels(column);
                                    int width = (int)(headers[c].Width * t);
                                    sheet1.SetColumnWidth(column, width);
                                }
                            }

                            // The parent object and all its nested rows must fit on the current
                            // sheet together. If they don't, the loop stops without advancing
                            // iRow, and the same object is retried at the top of a fresh sheet.
                            // The nested header cells above have already been written to this
                            // sheet by then.
                            if (iRow2 + rows.Count + 1 > 1000000)
                            {
                                break; //no space to write rows, continue in new tab
                            }
                            IRow row = sheet1.CreateRow(iRow2);
                            // currentRow remembers where the parent row started, so its cells can
                            // be merged down over the nested rows later.
                            var currentRow = iRow2;
                            for (int i2 = 0; i2 < columnAttrs.Count; i2++)
                            {
                                string val = columnAttrs[i2].Item1.GetValue(obj, null)?.ToString();
                                if (val?.Length > 32767)
                                {
                                    val = val.Substring(0, 32767);
                                }

                                if (string.IsNullOrEmpty(val))
                                {
                                    val = string.Empty;
                                }

                                ICell cell = row.CreateCell(i2);
                                cell.SetCellValue(val);
                                cell.CellStyle = defaultStyle;
                            }
                            // The first nested row shares the parent's row; each further nested
                            // row gets a new sheet row. A nested list that is null or empty takes
                            // exactly one row, handled by the else branch.
                            if (nested != null && rows.Count > 0)
                            {
                                for (var r = 0; r < rows.Count; r++)
                                {
                                    if (r > 0)
                                    {
                                        row = sheet1.CreateRow(iRow2);
                                    }

                                    List<string> cells = rows[r];
                                    for (var i2 = 0; i2 < headers.Count; i2++)
                                    {
                                        string val = cells[i2];
                                        if (val.Length > 32767)
                                        {
                                            val = val.Substring(0, 32767);
                                        }

                                        var column = columnAttrs.Count + i2;
                                        if (string.IsNullOrEmpty(val))
                                        {
                                            val = string.Empty;
                                        }
                                        ICell cell = row.CreateCell(column);
                                        cell.SetCellValue(val);
                                        cell.CellStyle = defaultStyle;
                                    }
                                    iRow2++;
                                }
                                // When a parent spans several nested rows, each main column is
                                // merged vertically over them. Example: a parent at row 5 with 3
                                // nested rows merges rows 5 to 7 in every main column. A single
                                // nested row needs no merge.
                                for (var i2 = 0; i2 < columnAttrs.Count; i2++)
                                {
                                    if (rows.Count > 1)
                                    {
                                        var cra = new CellRangeAddress(currentRow, currentRow + rows.Count - 1, i2, i2);
                                        // The border is applied across the merged range so the
                                        // merged block keeps the same hair outline as an ordinary
                                        // data cell.
                                        setRegionBorder(sheet1, defaultStyle.BorderBottom, cra);
                                        // The unchecked variant skips NPOI's overlap validation.
                                        // Each range here covers only the rows just written for
                                        // this parent, so ranges do not repeat.
                                        sheet1.AddMergedRegionUnsafe(cra);
                                    }
                                }
                            }
                            else
                            {
                                iRow2++;
                            }
                        }
                        else
                        {
                            if (iRow2 + 1 > 1000000)
                            {
                                break; //no space to write rows, continue in new tab
                            }
                            IRow row = sheet1.CreateRow(iRow2);
                            for (int i2 = 0; i2 < columnAttrs.Count; i2++)
                            {
                                string val = columnAttrs[i2].Item1.GetValue(obj, null)?.ToString();
                                if (val?.Length > 32767)
                                {
                                    val = val.Substring(0, 32767);
                                }

                                if (string.IsNullOrEmpty(val))
                                {
                                    val = string.Empty;
                                }
                                ICell cell = row.CreateCell(i2);
                                cell.SetCellValue(val);
                                cell.CellStyle = defaultStyle;
                            }

                            iRow2++;
                        }

                        // Recording progress only after an object is fully written is what lets a
                        // break resume at the right object on the next sheet.
                        iRow = i1 + 1;
                    }
                }
                // All sheets are serialized together once, after every object has been placed.
                workbook.Write(fs, false);
                fs.Close();
            }
        }

        /// <summary>
        /// Takes a nested collection as dynamic, so it only needs Count and an integer indexer. The
        /// columns come from the ExcelColumnAttribute properties of the first element's runtime
        /// type, and those same properties are read from every later element. headers receives the
        /// attribute objects themselves, so their Header and Width are used by the callers. Each
        /// row holds one string per column, with null values stored as empty strings. An empty
        /// collection returns two empty lists.
        /// </summary>
        public void GetNestedTable(dynamic list, out List<ExcelColumnAttribute> headers,
            out List<List<string>> rows)
        {
            headers = new List<ExcelColumnAttribute>();
            rows = new List<List<string>>();
            var columnAttrs = new List<Tuple<PropertyInfo, ExcelColumnAttribute>>();
            var i1 = 0;
            while (i1 < list.Count)
            {
                var type = list[i1].GetType();
                // Columns are gathered once, from element 0, so all rows share one column layout
                // and rows.Count equals the collection's Count.
                if (i1 == 0)
                {
                    foreach (PropertyInfo propInfo in type.GetProperties())
                    {
                        var columnAttr =
                            propInfo.GetCustomAttributes(typeof(ExcelColumnAttribute), true).FirstOrDefault() as
                                ExcelColumnAttribute;
                        if (columnAttr != null)
                        {
                            columnAttrs.Add(Tuple.Create(propInfo, columnAttr));
                        }
                    }

                    for (var i = 0; i < columnAttrs.Count; i++)
                    {
                        headers.Add(columnAttrs[i].Item2);
                    }
                }
                var cells = new List<string>();
                for (var i = 0; i < columnAttrs.Count; i++)
                {
                    // Null property values become empty strings. That guarantees non-null cells,
                    // which the callers rely on when they read the Length of nested values.
                    var val = columnAttrs[i].Item1.GetValue(list[i1], null)?.ToString() ?? "";
                    if (val.Length > 32767)
                    {
                        val = val.Substring(0, 32767);
                    }

                    if (string.IsNullOrEmpty(val))
                    {
                        val = string.Empty;
                    }
                    cells.Add(val);
                }

                rows.Add(cells);
                i1++;
            }
        }

        /// <summary>
        /// Draws the given border style on all four edges of a cell range, so a merged block gets a
        /// border like a single cell. The enum is cast to its numeric value because RegionUtil is
        /// called here with an int border code.
        /// </summary>
        public void setRegionBorder(ISheet sheet, BorderStyle border, CellRangeAddress cra)
        {
            RegionUtil.SetBorderBottom((int)border, cra, sheet);
            RegionUtil.SetBorderTop((int)border, cra, sheet);
            RegionUtil.SetBorderLeft((int)border, cra, sheet);
            RegionUtil.SetBorderRight((int)border, cra, sheet);
        }
    }
}
