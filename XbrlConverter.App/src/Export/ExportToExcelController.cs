/*
 * Streams fact rows into one or more .xlsx workbooks built with NPOI. When a row's index passes
 * the configured limit, the output moves on to a new, numbered file. Callers run BeginExport to
 * create the file, sheet, column widths and header row, then call ProcessExport once per row with
 * the current export key, then EndExport to write and close the workbook. Dispose releases
 * whatever workbook and stream remain. Each sheet has the same layout: a row-number column, one
 * column per hierarchy level, one column per context period, and three trailing columns for format
 * type, format value and unit. Number facts become numeric cells with cached per-precision styles,
 * unless they carry more than fifteen digits, in which case they stay text.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using NPOI.SS.UserModel;

using XbrlConverter.App.Helpers;
using XbrlConverter.Model;


namespace XbrlConverter.Export
{
    /// <summary>
    /// Holds the state of one export at a time: the open stream and workbook, the next sheet row,
    /// the current file key and the names already used. Calls on one instance therefore have to
    /// follow the Begin, Process, End order.
    /// </summary>
    public class ExportToExcelController : IDisposable
    {
        /// <summary>
        /// Number facts are parsed with these, so '.' is the only accepted decimal separator and
        /// ',' is read as a group separator, whatever the machine's culture is.
        /// </summary>
        private readonly NumberStyles _numberStyles = NumberStyles.Number;
        private readonly CultureInfo _cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        
        /// <summary>
        /// Default and fallback length to which an export name is cut before numbering and the
        /// extension are added.
        /// </summary>
        private const int EXPORT_ROLE_NAME_DEF_LENGTH = 60;
        private const string EXPORT_FILE_EXTENSION = "xlsx";

        /// <summary>
        /// Dates are written as text in these patterns, not as Excel date values.
        /// </summary>
        private const string DATE_STRING_FORMAT = "dd.MM.yyyy";
        private const string DATE_TIME_STRING_FORMAT = "dd.MM.yyyy HH:mm:ss";

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Total sheet columns, computed once by SetClassProperties from the hierarchy depth and
        /// the period count.
        /// </summary>
        private int _columnsMaxCount;
        /// <summary>
        /// Number of period value columns. It also bounds the inner header loop and the slice of
        /// Fact.Values that is read.
        /// </summary>
        private int _periodColumsCount;
        /// <summary>
        /// Rollover threshold compared with the caller's row.Index in ProcessExport, not with the
        /// sheet position.
        /// </summary>
        private int _rowsMaxCount;
        private int _exportRoleNameMaxLength;
        private int _hierarchyLevelsMaxCount;
        private bool _useFormat = true;

        /// <summary>
        /// Sheet position of the next data row. It starts at 1 because row 0 holds the header, and
        /// it is reset to 1 for every new file.
        /// </summary>
        private int _currentRowIndex = 1;

        /// <summary>
        /// Set by BeginExport and cleared only by EndExport. While it is set, a second BeginExport
        /// returns an error and ProcessExport accepts rows.
        /// </summary>
        protected bool _inProgress;
        private bool _overwrite;

        /// <summary>
        /// Set of every file name handed out, which ModifyExistFileName both checks and extends.
        /// The constructor stores the caller's set itself, so names added here are visible to the
        /// caller and to other controllers given the same set.
        /// </summary>
        private HashSet<string> exportKeys = new HashSet<string>();

        public ReplaceForbiddenCharacters OnReplaceForbiddenCharacters { get; private set; }
        public string ExportFolderPath { get; private set; }
        public string CurrentExportKey { get; private set; }
        /// <summary>
        /// Keys of files already closed by a rollover. ExportFileNameGenerator counts matches in
        /// this list to number the next file.
        /// </summary>
        public List<string> ExportedKeys { get; private set; }

        /// <summary>
        /// File stream, workbook, sheet and cell styles of the file being written. These are
        /// replaced on BeginExport and on each rollover.
        /// </summary>
        protected SpreadsheetStreamingSettings CurrentExportSettings { get; private set; }

        protected ContextPeriod CurrentContextPeriod { get; set; }
        protected ContextPeriod CurrentAdditionalContextPeriod { get; set; }
        protected List<ContextPeriod> OtherContextPeriods { get; set; }

        private const string CANCEL_EXPORT_MESSAGE = "Выгрузка отменена.";
        private const string ERROR_START_EXPORT_IN_PROGRESS = "Процедура выгрузки уже определена и готова к запуску по заданному файлу {0}.";
        private const string ERROR_PROCESS_EXPORT_NOT_IN_PROGRESS = "Процедура выгрузки не определена и не готова к запуску.";
        private const string ERROR_CREATE_EXPORT_FILE = "Не удалось создать файл для выгрузки.";
        private const string ERROR_CREATE_EXPORT_SETTINGS = "Не удалось настроить файл для выгрузки.";
        private const string ERROR_BEGIN_EXPORT = "В процессе подготовки начала выгрузки произошла ошибка.";
        private const string ERROR_WRIGHT_ASSECC_EXPORT_FOLDER = "Отсутствует доступ на запись к папке выгрузки";

        /// <summary>
        /// Validates the settings, copies them into fields and then derives the column counts.
        /// SetClassProperties must run last because it reads the period properties and the
        /// hierarchy depth assigned above it.
        /// </summary>
        public ExportToExcelController(ExportToExcelSettings settings, HashSet<string> exportKeys)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (string.IsNullOrWhiteSpace(settings.ExportFolder))
            {
                throw new ArgumentNullException("ExportFolder");
            }

            OnReplaceForbiddenCharacters = settings.OnReplaceForbiddenCharacters;
            ExportFolderPath = settings.ExportFolder;
            _rowsMaxCount = settings.RowsMaxCount;
            _hierarchyLevelsMaxCount = settings.HierarchyLevelsMaxCount;

            ExportedKeys = new List<string>();

            CurrentContextPeriod = settings.CurrentContextPeriod;
            CurrentAdditionalContextPeriod = settings.CurrentAdditionalContextPeriod;
            OtherContextPeriods = settings.OtherContextPeriods;
            _exportRoleNameMaxLength = settings.ExportRoleNameMaxLength;

            _useFormat = settings.UseFormat;
            _overwrite = settings.Overwrite;

            // Kept by reference, not copied, so uniqueness of file names holds across everything
            // that shares this set.
            this.exportKeys = exportKeys;

            SetClassProperties();
        }

        /// <summary>
        /// Yields EXPORT_ROLE_NAME_DEF_LENGTH, which is 60. The range test keeps any result between
        /// 1 and 245, and any exception also falls back to the default.
        /// </summary>
        public static int GetExportRoleNameMaxLength()
        {
            int result;
            try
            {
                result = EXPORT_ROLE_NAME_DEF_LENGTH;
                if (result <= 0 || result > 245)
                {
                    result = EXPORT_ROLE_NAME_DEF_LENGTH;
                }
            }
            catch (Exception ex)
            {
                log.Error($"Ошибка при получении значения максимальной длинны имени отчета для выполнения выгрузки в MS Excel. {ex.Message}");
                result = EXPORT_ROLE_NAME_DEF_LENGTH;
            }

            return result;
        }

        /// <summary>
        /// Starts a new export file. It cleans the name, ensures the folder, picks a unique file
        /// name, handles an existing file, and opens the stream and workbook. It then writes column
        /// widths and the header row. Failures while deleting a file or finding an existing one
        /// reach the caller as exceptions. Other failures are logged and returned as an Error
        /// result.
        /// </summary>
        public ExportProcessResult BeginExport(string exportName, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(exportName))
            {
                throw new ArgumentNullException("exportName");
            }

            ExportProcessResult result = new ExportProcessResult() { Result= ExportProcessResultType.Ok };

            if (token.IsCancellationRequested) 
            {
                result.Result = ExportProcessResultType.Cancel;
                result.Message = CANCEL_EXPORT_MESSAGE;
            }

            // An export already in progress is left untouched and an error result is returned.
            if (_inProgress)
            {
                result.Result = ExportProcessResultType.Error;
                result.Message = string.Format(ERROR_START_EXPORT_IN_PROGRESS, CurrentExportKey);
                return result;
            }
            // Marked before any file work, so an exception after this point leaves the controller
            // in the in-progress state.
            _inProgress = true;

            try
            {
                // The delegate receives the name and an empty replacement string; its result is
                // what the file name is built from.
                if (OnReplaceForbiddenCharacters != null)
                {
                    exportName = OnReplaceForbiddenCharacters.Invoke(exportName, string.Empty);
                }

                DirectoryOperations.CheckExistsDirectory(ExportFolderPath, true);

                // The generated name may be truncated, numbered with "_n" or suffixed "(n)". It is
                // also recorded in the shared key set at this point, even if the file is never
                // created.
                string fileName = ExportFileNameGenerator(exportName);
                string fileNameFullPath = CombineFileFullPath(fileName);
                // With Overwrite set, the old file is deleted first; otherwise an existing file
                // stops the export with ExportToExcelFileExistsException.
                if (File.Exists(fileNameFullPath))
                {
                    if (_overwrite)
                    {
                        try
                        {
                            File.Delete(fileNameFullPath);
                        }
                        catch (Exception ex)
                        {
                            throw new ExportToExcelErrorWhenDeletingFileException(fileNameFullPath, ex);
                        }
                    }
                    else
                    {
                        throw new ExportToExcelFileExistsException(fileNameFullPath);
                    }
                }

                // The file name itself becomes the export key that every following ProcessExport
                // call must pass.
                CurrentExportKey = fileName;
                _currentRowIndex = 1;
                // Releases the workbook and stream of any earlier export before
                // GenerateNewSettings replaces CurrentExportSettings.
                DisposeCurrentExportSettings();
                string message;
                if (!GenerateNewSettings(fileName, fileNameFullPath, out message))
                {
                    result.Result = ExportProcessResultType.Error;
                    result.Message = message;
                    return result;
                }

                // Both branches produce the same columns and header text; the formatted pair also
                // sets pixel widths and cell styles.
                if (_useFormat)
                {
                    GenerateColumnsFormat();
                    GenerateHeaderRowWithFormat();
                }
                else
                {
                    GenerateColumns();
                    GenerateHeaderRow();
                }
            }
            catch (ExportToExcelErrorWhenDeletingFileException)
            {
                throw;
            }
            catch (ExportToExcelFileExistsException) 
            {
                throw;
            }
            catch (Exception ex)
            {
                log.Error($"{ERROR_BEGIN_EXPORT} erportName: {exportName} Ошибка: {ex.Message}");
                result.Result = ExportProcessResultType.Error;
                result.Message = $"{ERROR_BEGIN_EXPORT} Выгрузка для {exportName}";
            }
            return result;
        }

        /// <summary>
        /// Opens the target file and builds a fresh workbook, sheet and style set. On success it
        /// publishes them as CurrentExportSettings; on any failure it returns false with a
        /// user-facing message and leaves CurrentExportSettings as it was.
        /// </summary>
        private bool GenerateNewSettings(string fileName, string fileNameFullPath, out string message)
        {
            message = string.Empty;
            SpreadsheetStreamingSettings newSettings = new SpreadsheetStreamingSettings()
            {
                
            };
            
            try
            {
                // FileMode.Create truncates a file left at that path. FileShare.Read lets other
                // processes read the file while it is being written.
                newSettings.FileStream = new FileStream(fileNameFullPath, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            catch (UnauthorizedAccessException ex)
            {
                log.Error($"{ERROR_CREATE_EXPORT_FILE} fileNameFullPath: {fileNameFullPath} Ошибка {ex.Message}");
                message = $"{ERROR_WRIGHT_ASSECC_EXPORT_FOLDER} {ExportFolderPath}";
                return false;
            }
            catch (Exception ex)
            {
                log.Error($"{ERROR_CREATE_EXPORT_FILE} fileNameFullPath: {fileNameFullPath} Ошибка {ex.Message}");
                message = $"{ERROR_CREATE_EXPORT_FILE} {fileNameFullPath}";
                return false;
            }

            try
            {
                newSettings.WorkbookExporter = new NPOI.XSSF.UserModel.XSSFWorkbook();
                newSettings.WorksheetExporter = newSettings.WorkbookExporter.CreateSheet("Лист 1");


                // Each style is created inside the new workbook, because a style object can only
                // be used in the workbook that created it.
                newSettings.HeaderRowCellFormat = GetHeaderRowCellFormat(newSettings.WorkbookExporter);
                newSettings.TableRowNumberCellFormat = GetTableRowNumberCellFormat(newSettings.WorkbookExporter);
                newSettings.TableRowTextCellFormat = GetTableRowTextCellFormat(newSettings.WorkbookExporter);
                newSettings.TableRowValueFactCellFormat = GetTableRowValueFactCellFormat(newSettings.WorkbookExporter);
                newSettings.TableRowValueFactCellDecimalFormat = GetTableRowValueFactCellDecimalFormat(newSettings.WorkbookExporter);
                newSettings.TableRowValueFactCellIntegerFormat = GetTableRowValueFactCellIntegerFormat(newSettings.WorkbookExporter);
                newSettings.TableRowValueFactCellLongNumberFormat = GetTableRowValueFactCellLongNumberFormat(newSettings.WorkbookExporter);
            }
            catch (Exception ex) 
            {
                log.Error($"{ERROR_CREATE_EXPORT_SETTINGS}. Папка для выгрузки {fileNameFullPath} Ошибка {ex.Message}");
                message = $"{ERROR_CREATE_EXPORT_SETTINGS}. Папка для выгрузки {fileNameFullPath}";
                return false;
            }
            // Cached decimal styles belong to the previous workbook, so the cache is emptied
            // before the new one is used.
            decimalStylesDict.Clear();
            CurrentExportSettings = newSettings;
            return true;
        }

        private string CombineFileFullPath(string fileName)
        {
            return Path.Combine(ExportFolderPath, fileName);
        }

        /// <summary>
        /// Sets pixel widths: 55 for the row number, 400 per hierarchy level, 150 per period column
        /// and 100 for the three trailing columns. With 3 levels and 9 columns, column 0 gets 55,
        /// columns 1–3 get 400, columns 4–5 get 150 and columns 6–8 get 100.
        /// </summary>
        private void GenerateColumnsFormat()
        {
            SpreadsheetStreamingSettings settings = CurrentExportSettings;
            for (var i = 0; i < _columnsMaxCount; i++)
            {
                int width = 0;
                if (i == 0)
                {
                    width = 55;
                }
                else if (i > 0 && i <= _hierarchyLevelsMaxCount)
                {
                    width = 400;
                }
                else if (i > _hierarchyLevelsMaxCount && i < _columnsMaxCount - 3)
                {
                    width = 150;
                }
                else
                {
                    width = 100;
                }
                // The pixel target is multiplied by the column's current ratio of width units to
                // pixels, converting it into the units SetColumnWidth expects.
                settings.WorksheetExporter.SetColumnWidth(i, (int)(width * settings.WorksheetExporter.GetColumnWidth(i) / settings.WorksheetExporter.GetColumnWidthInPixels(i)));
            }
        }

        /// <summary>
        /// Unformatted variant: every column is set to 50 pixels through the same unit conversion.
        /// </summary>
        private void GenerateColumns()
        {
            SpreadsheetStreamingSettings settings = CurrentExportSettings;
            for (var i = 0; i < _columnsMaxCount; i++)
            {
                settings.WorksheetExporter.SetColumnWidth(i, (int)(50 * settings.WorksheetExporter.GetColumnWidth(i) / settings.WorksheetExporter.GetColumnWidthInPixels(i)));
            }
        }

        /// <summary>
        /// Appends one styled data row at _currentRowIndex. Column positions match the header.
        /// Values come from the row's hierarchy map and from Fact.Values, and the trailing columns
        /// hold the fact's format type, format value and unit.
        /// </summary>
        private void GenerateRowWithFormat(ExportToExcelRow exportedRow)
        {
            SpreadsheetStreamingSettings settings = CurrentExportSettings;
            string formatType = exportedRow.Fact.FormatType;
            string formatRank = exportedRow.Fact.FormatValue;
            string unit = exportedRow.Fact.Unit;

            // The sheet position comes from the internal counter. The displayed number in column 0
            // comes from exportedRow.Index, and the two can differ.
            IRow row = settings.WorksheetExporter.CreateRow(_currentRowIndex);
            _currentRowIndex++;

            for (var i = 0; i < _columnsMaxCount; i++)
            {
                if (i == 0)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue((double)exportedRow.Index);
                    cell.CellStyle = settings.TableRowNumberCellFormat;
                }
                else if (i > 0 && i <= _hierarchyLevelsMaxCount)
                {
                    ICell cell = row.CreateCell(i);
                    // HierarchyLevels is keyed by column index 1..HierarchyLevelsMaxCount; a
                    // missing level leaves an empty text cell.
                    if (exportedRow.HierarchyLevels.ContainsKey(i))
                    {
                        cell.SetCellValue(exportedRow.HierarchyLevels[i]);
                    }
                    else
                    {
                        cell.SetCellValue(string.Empty);
                    }
                    cell.CellStyle = settings.TableRowTextCellFormat;
                }
                else if (i > _hierarchyLevelsMaxCount && i < _columnsMaxCount - 3)
                {
                    // Period column i reads Values[i - levels - 1]; with 3 levels, columns 4 and 5
                    // read Values[0] and Values[1]. Values therefore needs at least one entry per
                    // period column.
                    string rawValue = exportedRow.Fact.Values[i - _hierarchyLevelsMaxCount - 1];
                    ICell cell = row.CreateCell(i);
                    // This style stays only for blank and non-number values, since SetCellValue
                    // replaces it for parsed numbers.
                    cell.CellStyle = settings.TableRowValueFactCellFormat;
                    string cellVal = rawValue;
                    if (string.IsNullOrWhiteSpace(cellVal))
                    {
                        cell.SetCellValue(string.Empty);
                    }
                    else
                    {
                        SetCellValue(cell, cellVal, exportedRow.Fact.ElType, exportedRow.Fact.EnumItems, settings);
                    }
                }
                else if (i == _columnsMaxCount - 3)
                {
                    string elementMeasurement = formatType;
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(elementMeasurement);
                    cell.CellStyle = settings.TableRowTextCellFormat;
                }
                else if (i == _columnsMaxCount - 2)
                {
                    ICell cell = row.CreateCell(i);
                    // The format value is written only when a format type is present; otherwise
                    // the cell is empty even if a value exists.
                    if (!string.IsNullOrWhiteSpace(formatType))
                    {
                        cell.SetCellValue(formatRank);
                    }
                    else
                    {
                        cell.SetCellValue(string.Empty);
                    }
                    cell.CellStyle = settings.TableRowNumberCellFormat;
                }
                else if (i == _columnsMaxCount - 1)
                {
                    ICell cell = row.CreateCell(i);
                    if (unit != null)
                    {
                        cell.SetCellValue(unit);
                    }
                    else
                    {
                        cell.SetCellValue(string.Empty);
                    }
                    cell.CellStyle = settings.TableRowTextCellFormat;
                }
            }
        }

        /// <summary>
        /// Same layout and values as GenerateRowWithFormat but without styles on the fixed cells.
        /// Number cells still receive styles from SetCellValue.
        /// </summary>
        private void GenerateRow(ExportToExcelRow exportedRow)
        {
            SpreadsheetStreamingSettings settings = CurrentExportSettings;
            string formatType = exportedRow.Fact.FormatType;
            string formatRank = exportedRow.Fact.FormatValue;
            string unit = exportedRow.Fact.Unit;

            IRow row = settings.WorksheetExporter.CreateRow(_currentRowIndex);
            _currentRowIndex++;

            for (var i = 0; i < _columnsMaxCount; i++)
            {
                if (i == 0)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue((double)exportedRow.Index);
                }
                else if (i > 0 && i <= _hierarchyLevelsMaxCount)
                {
                    ICell cell = row.CreateCell(i);
                    if (exportedRow.HierarchyLevels.ContainsKey(i))
                    {
                        cell.SetCellValue(exportedRow.HierarchyLevels[i]);
                    }
                    else
                    {
                        cell.SetCellValue(string.Empty);
                    }
                }
                else if (i > _hierarchyLevelsMaxCount && i < _columnsMaxCount - 3)
                {
                    string rawValue = exportedRow.Fact.Values[i - _hierarchyLevelsMaxCount - 1];
                    ICell cell = row.CreateCell(i);
                    string cellVal = rawValue;
                    if (string.IsNullOrWhiteSpace(cellVal))
                    {
                        cell.SetCellValue(string.Empty);
                    }
                    else
                    {
                        SetCellValue(cell, cellVal, exportedRow.Fact.ElType, exportedRow.Fact.EnumItems, settings);
                    }
                }
                else if (i == _columnsMaxCount - 3)
                {
                    string elementMeasurement = formatType;
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue(elementMeasurement);
                }
                else if (i == _columnsMaxCount - 2)
                {
                    ICell cell = row.CreateCell(i);
                    if (!string.IsNullOrWhiteSpace(formatType))
                    {
                        cell.SetCellValue(formatRank);
                    }
                    else
                    {
                        cell.SetCellValue(string.Empty);
                    }
                }
                else if (i == _columnsMaxCount - 1)
                {
                    ICell cell = row.CreateCell(i);
                    if (unit != null)
                    {
                        cell.SetCellValue(unit);
                    }
                    else
                    {
                        cell.SetCellValue(string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Writes header row 0. In the period range, an inner loop writes all period headers in one
        /// pass, advancing i itself, and then hands control back to the outer loop.
        /// </summary>
        private void GenerateHeaderRowWithFormat()
        {
            SpreadsheetStreamingSettings settings = CurrentExportSettings;
            IRow row = settings.WorksheetExporter.CreateRow(0);
            for (var i = 0; i < _columnsMaxCount; i++)
            {
                if (i == 0)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("№ п/п");
                    cell.CellStyle = settings.HeaderRowCellFormat;
                }
                else if (i > 0 && i <= _hierarchyLevelsMaxCount)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Уровень иерархии " + i);
                    cell.CellStyle = settings.HeaderRowCellFormat;
                }
                else if (i > _hierarchyLevelsMaxCount && i < _columnsMaxCount - 3)
                {
                    // The current period's header is its start and end dates, then the additional
                    // period's dates if present, then each other period's name. Trace with 3
                    // levels, current, additional and one other: headers land at 4, 5 and 6, and i
                    // ends at 7.
                    for (var j = 0; j < _periodColumsCount; j++) 
                    { 
                        if (j == 0)
                        {
                            ICell cell = row.CreateCell(i);
                            cell.SetCellValue(CurrentContextPeriod.StartDate.ToString(DATE_STRING_FORMAT) + " - " + CurrentContextPeriod.EndDate.ToString(DATE_STRING_FORMAT));
                            cell.CellStyle = settings.HeaderRowCellFormat;
                            i++;
                        }
                        else if (j == 1 && CurrentAdditionalContextPeriod != null)
                        {
                            ICell cell = row.CreateCell(i);
                            cell.SetCellValue(CurrentAdditionalContextPeriod.StartDate.ToString(DATE_STRING_FORMAT) + " - " + CurrentAdditionalContextPeriod.EndDate.ToString(DATE_STRING_FORMAT));
                            cell.CellStyle = settings.HeaderRowCellFormat;
                            i++;
                        }
                        else
                        {
                            // All other periods are written in one pass, and j is advanced for
                            // each of them so the outer j loop ends once every period column is
                            // filled.
                            foreach (ContextPeriod contextPeriod in OtherContextPeriods) 
                            { 
                                ICell cell = row.CreateCell(i);
                                cell.SetCellValue(contextPeriod.Name);
                                cell.CellStyle = settings.HeaderRowCellFormat;
                                j++;
                                i++;
                            }
                        }
                    }
                    // Undoes the extra step left by the inner loop, so the outer for's i++ lands
                    // exactly on the first trailing column.
                    i--; 
                }
                else if (i == _columnsMaxCount - 3)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Разрядность");
                    cell.CellStyle = settings.HeaderRowCellFormat;
                }
                else if (i == _columnsMaxCount - 2)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Величина атрибута Разрядности");
                    cell.CellStyle = settings.HeaderRowCellFormat;
                }
                else if (i == _columnsMaxCount - 1)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Единица измерения");
                    cell.CellStyle = settings.HeaderRowCellFormat;
                }
            }
        }

        /// <summary>
        /// Unstyled header row with the same texts and column positions as
        /// GenerateHeaderRowWithFormat.
        /// </summary>
        private void GenerateHeaderRow()
        {
            SpreadsheetStreamingSettings settings = CurrentExportSettings;
            IRow row = settings.WorksheetExporter.CreateRow(0);
            for (var i = 0; i < _columnsMaxCount; i++)
            {
                if (i == 0)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("№ п/п");
                }
                else if (i > 0 && i <= _hierarchyLevelsMaxCount)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Уровень иерархии " + i);
                }
                else if (i > _hierarchyLevelsMaxCount && i < _columnsMaxCount - 3)
                {
                    for (var j = 0; j < _periodColumsCount; j++)
                    {
                        if (j == 0)
                        {
                            ICell cell = row.CreateCell(i);
                            cell.SetCellValue(CurrentContextPeriod.StartDate.ToString(DATE_STRING_FORMAT) + " - " + CurrentContextPeriod.EndDate.ToString(DATE_STRING_FORMAT));
                            i++;
                        }
                        else if (j == 1 && CurrentAdditionalContextPeriod != null)
                        {
                            ICell cell = row.CreateCell(i);
                            cell.SetCellValue(CurrentAdditionalContextPeriod.StartDate.ToString(DATE_STRING_FORMAT) + " - " + CurrentAdditionalContextPeriod.EndDate.ToString(DATE_STRING_FORMAT));
                            i++;
                        }
                        else
                        {
                            foreach (ContextPeriod contextPeriod in OtherContextPeriods)
                            {
                                ICell cell = row.CreateCell(i);
                                cell.SetCellValue(contextPeriod.Name);
                                j++;
                                i++;
                            }
                        }
                    }
                    i--;
                }
                else if (i == _columnsMaxCount - 3)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Разрядность");
                }
                else if (i == _columnsMaxCount - 2)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Величина атрибута Разрядности");
                }
                else if (i == _columnsMaxCount - 1)
                {
                    ICell cell = row.CreateCell(i);
                    cell.SetCellValue("Единица измерения");
                }
            }
        }

        /// <summary>
        /// Writes a non-blank value according to the fact's element type. Dates and date-times
        /// become formatted text. Numbers become numeric cells when they fit in fifteen digits and
        /// parse under the invariant culture; otherwise they stay text. Strings and other types are
        /// written as their text.
        /// </summary>
        private void SetCellValue(ICell cell, string value, ExportFactElTypeEnum elType, Dictionary<string, string> enumItems, SpreadsheetStreamingSettings settings)
        {
            switch (elType)
            {
                case ExportFactElTypeEnum.dateItem:
                    {
                        // Convert.ToDateTime parses with the current culture, and an unparsable
                        // value throws, which ends the export call that wrote this row.
                        cell.SetCellValue(Convert.ToDateTime(value).ToString(DATE_STRING_FORMAT));
                        break;
                    }
                case ExportFactElTypeEnum.dateTimeItem:
                    {
                        cell.SetCellValue(Convert.ToDateTime(value).ToString(DATE_TIME_STRING_FORMAT));
                        break;
                    }
                case ExportFactElTypeEnum.numberItem:
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            // The sign is detected on the trimmed text; a leading '-' is later
                            // subtracted from the digit count.
                            var trimedValue = value?.Trim();
                            var isNegative = trimedValue?.StartsWith('-') ?? false;

                            var hasDecimalSeparator = value?.Contains(".") ?? false;
                            var isFraction = hasDecimalSeparator;
                            var decimals = 0;
                            if (isFraction)
                            {
                                // The number of places shown is counted before trailing zeros are
                                // stripped, so "12.500" keeps three places in its display format.
                                decimals = (trimedValue?.Split('.').LastOrDefault() ?? "").Length;
                                // Stripping trailing zeros and then a bare '.' gives the
                                // significant text: "-1234.500" becomes "-1234.5", and "12.000"
                                // becomes "12", which is no longer a fraction.
                                trimedValue = trimedValue?.TrimEnd('0');
                                trimedValue = trimedValue?.TrimEnd('.');
                                isFraction = trimedValue?.Contains(".") ?? false;
                            }

                            // Input such as ".0" strips down to nothing, so it is treated as zero.
                            if (string.IsNullOrEmpty(trimedValue))
                            {
                                trimedValue = "0";
                            }
                            // Digit count: "-1234.5" has length 7, minus 1 for the point and 1 for
                            // the sign, giving 5.
                            var length = trimedValue?.Length ?? 0;

                            if (isFraction)
                            {
                                length--;
                            }

                            if (isNegative)
                            {
                                length--;
                            }

                            // Fifteen significant digits is about what a double, and so an Excel
                            // numeric cell, holds exactly; longer numbers are kept as text instead
                            // of being rounded.
                            if (length <= 15)
                            {
                                double doubleValue;
                                if (Double.TryParse(trimedValue, _numberStyles, _cultureInfo, out doubleValue))
                                {
                                    cell.SetCellValue(doubleValue);
                                    cell.SetCellType(CellType.Numeric);

                                    // Any '.' in the original value, even one followed only by
                                    // zeros, gets a fixed-places style; "12.000" shows as 12.000
                                    // while "12" uses the integer format.
                                    if (hasDecimalSeparator)
                                    {
                                        cell.CellStyle = GetDecimalStyle(settings.WorksheetExporter, settings.TableRowValueFactCellFormat, decimals);
                                    }
                                    else
                                    {
                                        cell.CellStyle = settings.TableRowValueFactCellIntegerFormat;
                                    }
                                }
                                else
                                {
                                    // Unparsable input is written as text with '.' swapped for the
                                    // current culture's decimal separator.
                                    cell.SetCellValue(value?.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
                                    cell.SetCellType(CellType.String);
                                }
                            }
                            else
                            {
                                // Numbers over fifteen digits are written as text, also with the
                                // culture's decimal separator, using the quote-prefix style so
                                // Excel keeps them as text.
                                cell.CellStyle = settings.TableRowValueFactCellLongNumberFormat;
                                cell.SetCellValue(value?.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
                            }
                        }
                        else
                        {
                            cell.SetCellValue(value);
                            cell.SetCellType(CellType.String);
                        }
                        break;
                    }
                // Convert.ToString returns the string unchanged, so string facts are written as
                // they are.
                case ExportFactElTypeEnum.stringItem:
                    {
                        cell.SetCellValue(Convert.ToString(value));
                        break;
                    }
                default:
                    {
                        cell.SetCellValue(value.ToString());
                        break;
                    }
            }
        }

        /// <summary>
        /// The cache is keyed by style objects of the current workbook. It is cleared when a
        /// new workbook is created.
        /// </summary>
        private Dictionary<ICellStyle, Dictionary<int, ICellStyle>> decimalStylesDict = new Dictionary<ICellStyle, Dictionary<int, ICellStyle>>();
        
        /// <summary>
        /// Returns a style that copies baseStyle and adds a format with exactly `decimals` fixed
        /// places. Styles are cached per base style and place count, so a workbook gains one new
        /// style per distinct precision rather than one per cell.
        /// </summary>
        private ICellStyle GetDecimalStyle(ISheet sheet, ICellStyle baseStyle, int decimals)
        {
            Dictionary<int, ICellStyle>? decimalStylesDictNum = null; 
            if (!decimalStylesDict.TryGetValue(baseStyle, out decimalStylesDictNum))
            {
                decimalStylesDictNum = new Dictionary<int, ICellStyle>();
                decimalStylesDict.Add(baseStyle, decimalStylesDictNum);
            }

            ICellStyle? decimalStyle = null;
            if (decimalStylesDictNum.TryGetValue(decimals, out decimalStyle))
            {
                return decimalStyle;
            }
            else
            {
                decimalStyle = sheet.Workbook.CreateCellStyle();
                decimalStyle.CloneStyleFrom(baseStyle);
                var format = sheet.Workbook.CreateDataFormat();
                // For decimals = 3 the format is "#,##0.000": group separators and three fixed
                // places.
                decimalStyle.DataFormat = format.GetFormat("#,##0." + "".PadRight(decimals, '0'));
                decimalStylesDictNum.Add(decimals, decimalStyle);

                return decimalStyle;
            }
        }

        /// <summary>
        /// Header style: thin borders on all sides, top-aligned centred wrapped text and a solid
        /// 25% grey fill.
        /// </summary>
        public static ICellStyle GetHeaderRowCellFormat(NPOI.XSSF.UserModel.XSSFWorkbook w)
        {
            ICellStyle style = w.CreateCellStyle();
            style.BorderTop = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            style.VerticalAlignment = VerticalAlignment.Top;
            style.Alignment = HorizontalAlignment.Center;
            style.WrapText = true;
            style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
            style.FillPattern = FillPattern.SolidForeground;
            return style;
        }

        /// <summary>
        /// Right-aligned, non-wrapping bordered style used for the row-number and format-value
        /// columns.
        /// </summary>
        public static ICellStyle GetTableRowNumberCellFormat(NPOI.XSSF.UserModel.XSSFWorkbook w)
        {
            ICellStyle style = w.CreateCellStyle();
            style.BorderTop = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            style.VerticalAlignment = VerticalAlignment.Top;
            style.Alignment = HorizontalAlignment.Right;
            style.WrapText = false;
            return style;
        }

        /// <summary>
        /// Left-aligned, wrapped, bordered style for hierarchy, format-type and unit text.
        /// </summary>
        public static ICellStyle GetTableRowTextCellFormat(NPOI.XSSF.UserModel.XSSFWorkbook w)
        {
            ICellStyle style = w.CreateCellStyle();
            style.BorderTop = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            style.VerticalAlignment = VerticalAlignment.Top;
            style.Alignment = HorizontalAlignment.Left;
            style.WrapText = true;
            return style;
        }

        /// <summary>
        /// Centred, wrapped, bordered style. Period cells start with it, and it is the base that
        /// GetDecimalStyle clones for fractional numbers.
        /// </summary>
        public static ICellStyle GetTableRowValueFactCellFormat(NPOI.XSSF.UserModel.XSSFWorkbook w)
        {
            ICellStyle style = w.CreateCellStyle();
            style.BorderTop = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            style.VerticalAlignment = VerticalAlignment.Top;
            style.Alignment = HorizontalAlignment.Center;
            style.WrapText = true;
            return style;
        }

        /// <summary>
        /// Borderless style whose format shows thousands grouping and up to fourteen optional
        /// decimal places.
        /// </summary>
        public static ICellStyle GetTableRowValueFactCellDecimalFormat(NPOI.XSSF.UserModel.XSSFWorkbook w)
        {
            ICellStyle style = w.CreateCellStyle();
            style.BorderTop = BorderStyle.None;
            style.BorderRight = BorderStyle.None;
            style.BorderLeft = BorderStyle.None;
            style.BorderBottom = BorderStyle.None;
            var format = w.CreateDataFormat();
            style.DataFormat = format.GetFormat("#,##0.##############");
            return style;
        }

        /// <summary>
        /// Borderless "#,##0" style given to numbers written without a decimal point.
        /// </summary>
        public static ICellStyle GetTableRowValueFactCellIntegerFormat(NPOI.XSSF.UserModel.XSSFWorkbook w)
        {
            ICellStyle style = w.CreateCellStyle();
            style.BorderTop = BorderStyle.None;
            style.BorderRight = BorderStyle.None;
            style.BorderLeft = BorderStyle.None;
            style.BorderBottom = BorderStyle.None;
            var format = w.CreateDataFormat();
            style.DataFormat = format.GetFormat("#,##0");
            return style;
        }

        /// <summary>
        /// Borderless text style for numbers longer than fifteen digits.
        /// </summary>
        public static ICellStyle GetTableRowValueFactCellLongNumberFormat(NPOI.XSSF.UserModel.XSSFWorkbook w)
        {
            ICellStyle style = w.CreateCellStyle();
            style.BorderTop = BorderStyle.None;
            style.BorderRight = BorderStyle.None;
            style.BorderLeft = BorderStyle.None;
            style.BorderBottom = BorderStyle.None;
            ((NPOI.XSSF.UserModel.XSSFCellStyle)style).GetCoreXf().quotePrefix = true;
            return style;
        }

        private bool CheckExistFile(string fileName)
        {
            return File.Exists(CombineFileFullPath(fileName));
        }

        public static int FIXED_LENGTH_OF_PART_EXPORTED_FILE_NAME = 14;

        /// <summary>
        /// Writes one row into the current file, first rolling over to a new file when row.Index
        /// exceeds the row limit. Arguments are checked before cancellation or state, so a wrong
        /// key throws even for a cancelled or finished export. A rollover returns RowIndexChanged
        /// with the new key and RowIndex 1, and later calls must pass that new key.
        /// </summary>
        public ExportProcessResult ProcessExport(string exportKey, ExportToExcelRow row, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(exportKey))
            {
                throw new ArgumentNullException("exportKey");
            }
            // After a rollover the key changes, so a caller still holding the old key gets an
            // ArgumentException here.
            if (!CurrentExportKey.Equals(exportKey))
            {
                throw new ArgumentException("Неверное значение текущего ключа для выгрузки", exportKey);
            }
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            ExportProcessResult result = new ExportProcessResult() { Result = ExportProcessResultType.Ok };

            if (token.IsCancellationRequested)
            {
                result.Result = ExportProcessResultType.Cancel;
                result.Message = CANCEL_EXPORT_MESSAGE;
                return result;
            }

            if (!_inProgress)
            {
                result.Result = ExportProcessResultType.NotInProgress;
                result.Message = ERROR_PROCESS_EXPORT_NOT_IN_PROGRESS;
                return result;
            }

            try 
            {
                // With a limit of 1000, the row whose Index is 1001 triggers a new file and
                // becomes its first data row.
                if (row.Index > _rowsMaxCount)
                {
                    // Recording the finished key here is what lets the name generator number the
                    // next file "_2", "_3" and so on.
                    ExportedKeys.Add(CurrentExportKey);

                    // The new name is built from the current key with its extension and a numeric
                    // last "_" segment removed, so a numbered suffix is replaced instead of stacked.
                    exportKey = CurrentExportKey = ExportFileNameNewVersionGenerator(exportKey);
                    // The caller's row object is modified, so its Index restarts at 1 in the new
                    // file.
                    row.Index = 1;
                    _currentRowIndex = 1;

                    result.RowIndex = 1;
                    result.Result = ExportProcessResultType.RowIndexChanged;
                    result.ExportKey = exportKey;

                    if (CurrentExportSettings != null)
                    {
                        // The finished workbook is only written to disk at this point; up to now
                        // it lived in memory.
                        CurrentExportSettings.WorkbookExporter.Write(CurrentExportSettings.FileStream, false);
                        CurrentExportSettings.FileStream.Close();
                    }

                    DisposeCurrentExportSettings();

                    string message;
                    if (!GenerateNewSettings(CurrentExportKey, CombineFileFullPath(CurrentExportKey), out message))
                    {
                        result.Result = ExportProcessResultType.Error;
                        result.Message = message;
                        return result;
                    }

                    if (_useFormat)
                    {
                        GenerateColumnsFormat();
                        GenerateHeaderRowWithFormat();
                    }
                    else
                    {
                        GenerateColumns();
                        GenerateHeaderRow();
                    }
                }
                else 
                {
                    result.Result = ExportProcessResultType.Ok;
                }

                // Runs for both the normal and the rollover path, so the triggering row is written
                // into the newly opened file.
                if (_useFormat)
                {
                    GenerateRowWithFormat(row);
                }
                else 
                {
                    GenerateRow(row);
                }
            }
            catch (Exception ex)
            {
                result.Result = ExportProcessResultType.Error;
                result.Message = ex.Message;
                throw;
            }

            return result;
        }

        /// <summary>
        /// Writes the workbook to its stream, closes the stream and ends the in-progress state. It
        /// needs a successful BeginExport first, because it uses CurrentExportSettings directly.
        /// The workbook object itself is released only by Dispose or the next BeginExport.
        /// </summary>
        public void EndExport()
        {
            CurrentExportSettings.WorkbookExporter.Write(CurrentExportSettings.FileStream, false);
            CurrentExportSettings.FileStream.Close();
            _inProgress = false;
        }

        /// <summary>
        /// Builds a file name: the label cut to the maximum length, "_n" when earlier split files
        /// contain it, then ".xlsx", all made unique against the shared set. Example: "Report" with
        /// no earlier splits gives "Report.xlsx"; with "Report.xlsx" already in ExportedKeys it
        /// gives "Report_2.xlsx".
        /// </summary>
        private string ExportFileNameGenerator(string lable)
        {
            if (string.IsNullOrWhiteSpace(lable))
            {
                throw new ArgumentNullException("lable");
            }

            StringBuilder sb = new StringBuilder();
            if (lable.Length > _exportRoleNameMaxLength)
            {
                sb.Append(lable.Substring(0, _exportRoleNameMaxLength));
            }
            else
            {
                sb.Append(lable);
            }

            // This is a substring match, so any earlier key containing the base name counts, not
            // only exact repeats.
            int equalsExportNameCount = ExportedKeys.Count(f => f.Contains(sb.ToString()));
            if (equalsExportNameCount > 0)
            {
                equalsExportNameCount++;
                sb.Append(string.Format("_{0}", equalsExportNameCount));
            }
            sb.Append(string.Format(".{0}", EXPORT_FILE_EXTENSION));

            return ModifyExistFileName(sb.ToString());
        }

        /// <summary>
        /// Derives the next split name from the current key. Example: "Report_2.xlsx" has base
        /// "Report_2", whose all-digit last part is dropped to give "Report"; with two exported
        /// keys that contain it, the result is "Report_3.xlsx".
        /// </summary>
        private string ExportFileNameNewVersionGenerator(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            string baseName = Path.GetFileNameWithoutExtension(fileName);
            string lastPart = baseName.Split('_').Last();
            // Only an all-digit final segment is removed, so names such as "Sales_Q1" keep their
            // last part.
            if (baseName.Contains("_") && lastPart.Length > 0 && lastPart.All(char.IsDigit))
            {
                baseName = ExcludeStringItemAterEndSplitter(baseName, '_');
            }
            return ExportFileNameGenerator(baseName);
        }

        /// <summary>
        /// Returns the string without its last splitter-separated segment, for example "a_b_3"
        /// becomes "a_b". A string without the splitter comes back unchanged.
        /// </summary>
        private string ExcludeStringItemAterEndSplitter(string str, char splitter)
        {
            string[] insertStr = str.Split(splitter);
            if (insertStr.Length > 1)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < insertStr.Length - 1; i++)
                {
                    if (sb.Length == 0)
                    {
                        sb.Append(insertStr[i]);
                    }
                    else
                    {
                        sb.AppendFormat("{0}{1}", splitter, insertStr[i]);
                    }
                }
                return sb.ToString();
            }
            return str;
        }

        /// <summary>
        /// Переименовывает имя файла, если такое имя уже использовано, и запоминает полученное имя
        /// </summary>
        /// <param name="fileName">Переименовываемое имя файла</param>
        /// <returns>Возвращает новое переименованное имя файла или исходное имя файла, если оно ещё не использовано</returns>
        protected string ModifyExistFileName(string fileName)
        {
            string newFileName = fileName;

            int counter = 0;
            // Removes the text after the last '.', so "Report.xlsx" gives "Report" as the stem for
            // "(n)" suffixes.
            string fileNameNoExtension = ExcludeStringItemAterEndSplitter(newFileName, '.');
            
            // Counts up until a free name is found: "Report(1).xlsx", then "Report(2).xlsx", and
            // so on.
            while (exportKeys.Contains(newFileName))
            {
                counter++;
                newFileName = string.Format("{0}({1}).{2}", fileNameNoExtension, counter, EXPORT_FILE_EXTENSION);
            }

            exportKeys.Add(newFileName);

            return newFileName;
        }

        /// <summary>
        /// Clears the split history and releases the current workbook and stream; it does not write
        /// pending data to disk.
        /// </summary>
        public void Dispose()
        {
            if (ExportedKeys != null) 
            {
                ExportedKeys.Clear();
            }
            DisposeCurrentExportSettings();
        }

        /// <summary>
        /// Disposes the workbook and stream but leaves the CurrentExportSettings reference in
        /// place, and the stream may already have been closed by EndExport or a rollover.
        /// </summary>
        private void DisposeCurrentExportSettings()
        {
            if (CurrentExportSettings != null)
            {
                if (CurrentExportSettings.WorkbookExporter != null)
                {
                    CurrentExportSettings.WorkbookExporter.Dispose();
                }
                if (CurrentExportSettings.FileStream != null)
                {
                    CurrentExportSettings.FileStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Counts one period column for each present current, additional or other period. The
        /// result fixes the column layout for every file this instance writes.
        /// </summary>
        private void SetClassProperties()
        {
            int periodColumsCount = 0;
            if (CurrentContextPeriod != null)
            {
                periodColumsCount++;
            }
            if (CurrentAdditionalContextPeriod != null)
            {
                periodColumsCount++;
            }
            if (OtherContextPeriods != null)
            {
                foreach (var contextPeriod in OtherContextPeriods)
                {
                    periodColumsCount++;
                }
            }

            _periodColumsCount = periodColumsCount;
            // Adds four fixed columns: the row number at 0 and the three trailing ones. Three
            // levels and two periods give 9 columns: hierarchy at 1–3, periods at 4–5 and trailing
            // columns at 6, 7 and 8.
            _columnsMaxCount = _hierarchyLevelsMaxCount + _periodColumsCount + 4;
        }
    }
}
