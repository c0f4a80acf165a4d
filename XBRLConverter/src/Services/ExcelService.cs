/*
 * Writes a list of objects to one or more .xlsx files with Telerik's streaming exporter, one
 * worksheet per file. Only public properties marked with ExcelColumnAttribute become columns, and
 * they use the attribute's width and header. ExcelTabAttribute on the item type names the sheet.
 * ExportToXlsx first collects the marked properties by reflection. It then loops over the data in
 * slices and opens a new file for each slice, writing column widths, an optional header row, and
 * one row of text cells per item.
 */
using Telerik.Documents.SpreadsheetStreaming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Атрибут определяющий имя вкладки
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExcelTabAttribute : Attribute
    {
        /// <summary>
        /// Sheet name read by ExportToXlsx; when it is null the sheet is named Лист 1.
        /// </summary>
        private string _label;
        public string Label
        {
            get => _label;
            set => _label = value;
        }

        public ExcelTabAttribute(string label = null)
        {
            _label = label;
        }
    }

    /// <summary>
    /// Атрибут определяющий изменяемое имя колонки
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelColumnAttribute : Attribute
    {
        private string _header;
        /// <summary>
        /// Column width in pixels, passed to SetWidthInPixels; the constructor defaults it to 50.
        /// </summary>
        private int _width;

        public string Header
        {
            get => _header;
            set => _header = value;
        }

        public int Width
        {
            get => _width;
            set => _width = value;
        }

        public ExcelColumnAttribute(string header = null, int width = 50)
        {
            _header = header;
            _width = width;
        }
    }

    /// <summary>
    /// Сервис экспорта данных в Excel
    /// </summary>
    public class ExcelService : IExcelService
    {
        /// <summary>
        /// Метод выгружает в таблицу данные с объекта переданного типа
        /// если переданы атрибуты для колонок - учитывает их
        /// если переданы атрибуты для вкладки - учитывает их
        /// 
        /// Проверяет наличие колонок, после чего контролирует в случае 
        /// превышения допустимого числа строк для отчета - 
        /// разделяет данные на несколько файлов
        /// </summary>
        /// <typeparam name="T">тип объекта с данными</typeparam>
        /// <param name="fileName">имя файла</param>
        /// <param name="data">список данных</param>
        public void ExportToXlsx<T>(string fileName, List<T> data)
        {
            // The lookup uses inherit true, so a label declared on a base class also applies; only
            // the first match is used.
            Type type = typeof(T);
            ExcelTabAttribute excelTab = type.GetCustomAttributes(typeof(ExcelTabAttribute), true).FirstOrDefault() as ExcelTabAttribute;
            List<Tuple<PropertyInfo, ExcelColumnAttribute>> columns = new List<Tuple<PropertyInfo, ExcelColumnAttribute>>();

            // Columns follow the order in which GetProperties returns the properties. Properties
            // without ExcelColumnAttribute are left out entirely.
            foreach (var item in type.GetProperties())
            {
                ExcelColumnAttribute attr = item.GetCustomAttributes(typeof(ExcelColumnAttribute), true).FirstOrDefault() as ExcelColumnAttribute;
                if (attr != null)
                    columns.Add(Tuple.Create(item, attr));
            }

            // With no marked property, nothing is written and no file is created. An empty list
            // also produces no file, because the loop below never runs.
            if (columns.Count > 0)
            {
                int index = 0;
                int subFile = 0;
                string newFileName = fileName;

                // index is the first item not yet written; each pass writes one file and moves
                // index forward.
                while (index < data.Count)
                {
                    if (subFile > 0)
                    {
                        // The first file keeps fileName, and later ones put a counter before the
                        // extension. For example, report.xlsx with 2,500,000 items gives
                        // report.xlsx, report_1.xlsx and report_2.xlsx, holding 1,000,000,
                        // 1,000,000 and 500,000 rows.
                        newFileName = Path.Combine(Path.GetDirectoryName(fileName), string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(fileName), subFile, Path.GetExtension(fileName)));
                    }

                    subFile++;

                    List<T> subData;

                    // Below this count the whole list goes to one file, and index jumps to the end
                    // so the loop stops after one pass. From this count upward, slices of at most
                    // 1,000,000 items are copied out with GetRange.
                    if (data.Count < 1048575)
                    {
                        subData = data;
                        index = data.Count;
                    }
                    else
                    {
                        int count = Math.Min(1000000, data.Count - index);
                        subData = data.GetRange(index, count);
                        index += count;
                    }

                    // FileMode.Create overwrites any file of the same name. The nested usings
                    // dispose the worksheet first, then the workbook, then the stream, so each
                    // file is closed before the next pass opens another.
                    using (FileStream stream = new FileStream(newFileName, FileMode.Create))
                        using (IWorkbookExporter workbookExporter = SpreadExporter.CreateWorkbookExporter(SpreadDocumentFormat.Xlsx, stream))
                            using (IWorksheetExporter worksheetExporter = workbookExporter.CreateWorksheetExporter(excelTab?.Label ?? "Лист 1"))
                            {
                                // Each column is exported for its width, and this flag records
                                // whether any column has a non-empty header.
                                bool columnHasName = false;

                                for (int y = 0; y < columns.Count; y++)
                                {
                                    using (IColumnExporter columnExporter = worksheetExporter.CreateColumnExporter())
                                    {
                                        columnExporter.SetWidthInPixels(columns[y].Item2.Width);

                                        if (!columnHasName && !string.IsNullOrEmpty(columns[y].Item2.Header))
                                        {
                                            columnHasName = true;
                                        }
                                    }
                                }

                                // The header row is written only if at least one header is set. In
                                // that row, columns without a header get an empty cell so that
                                // later cells keep their positions.
                                if (columnHasName)
                                {
                                    using (IRowExporter rowExporter = worksheetExporter.CreateRowExporter())
                                    {
                                        for (int x = 0; x < columns.Count; x++)
                                        {
                                            string value = columns[x].Item2.Header;
                                            if (string.IsNullOrEmpty(value)) value = string.Empty;

                                            using (ICellExporter cellExporter = rowExporter.CreateCellExporter())
                                            {
                                                cellExporter.SetValue(value);
                                            }
                                        }
                                    }
                                }

                                foreach (var item in subData)
                                {
                                    using (IRowExporter rowExporter = worksheetExporter.CreateRowExporter())
                                    {
                                        for (int x = 0; x < columns.Count; x++)
                                        {
                                            // Every value is written as text through ToString, so
                                            // numbers and dates are stored as strings. A null
                                            // value or an empty string gives an empty cell, which
                                            // keeps the columns aligned.
                                            string value = columns[x].Item1.GetValue(item, null)?.ToString();
                                            if (string.IsNullOrEmpty(value)) value = string.Empty;

                                            using (ICellExporter cellExporter = rowExporter.CreateCellExporter())
                                            {
                                                cellExporter.SetValue(value);
                                            }
                                        }
                                    }
                                }
                            }
                }
            }
        }
    }
}
