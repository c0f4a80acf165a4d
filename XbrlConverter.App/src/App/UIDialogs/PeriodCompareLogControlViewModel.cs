/*
 * Holds a period comparison table as rows of cell objects, plus the DataGrid columns that describe
 * it, and raises change notifications when either reference is replaced. An export command is
 * enabled only while a table is present. It asks for a save path and builds fixed-width Excel
 * column descriptions from the column headers. It then turns each cell into text and passes the
 * rows to the Excel service. Export errors are logged and reported through the dialog service, and
 * Clear drops the table and empties the column collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs;

public partial class PeriodCompareLogControlViewModel : XbrlConverterBaseViewModel
{
    /// <summary>
    /// Aliases over the inherited _dIalog and _excel members, so the command body works against the
    /// dialog and Excel service interfaces.
    /// </summary>
    private XbrlConverter.Services.IDialogService _dialogService => _dIalog;
    private IExcelService _viewer => _excel;

    #region Properties

    public List<List<object>> PeriodCompareTable 
    {
        get => _periodCompareTable;
        set
        {
            // The comparison is by reference: reassigning the same list instance raises no
            // notification, so in-place edits do not refresh bindings.
            if(_periodCompareTable != value)
            {
                _periodCompareTable = value;
                OnPropertyChanged(nameof(PeriodCompareTable));
            }
        }
    }

    public ObservableCollection<DataGridColumn> PeriodCompareTableColumns
    {
        get => _periodCompareTableColumns;
        set
        {
            if (_periodCompareTableColumns != value)
            {
                _periodCompareTableColumns = value;
                OnPropertyChanged(nameof(PeriodCompareTableColumns));
            }
        }
    }

    /// <summary>
    /// Both backing fields start null, so the export command starts disabled until a table is
    /// assigned.
    /// </summary>
    private List<List<object>>? _periodCompareTable = null;
    private ObservableCollection<DataGridColumn>? _periodCompareTableColumns = null;

    #endregion

    #region RelayCommand

    #region ExportToXlsx

    public bool CanExecuteExportToXlsX() => PeriodCompareTable != null;

    [RelayCommand(CanExecute = (nameof(CanExecuteExportToXlsX)))]
    public async Task ExportToXlsx()
    {
        var path = await _dialogService.FileSave("Сравнение периодов", "xlsx", "Файлы Excel (*.xlsx)|.xlsx");
        // A null or empty path skips the whole export, including the completion message.
        if (!string.IsNullOrEmpty(path))
        {
            List<ExcelColumnAttribute> columns = new List<ExcelColumnAttribute>();
            for (int i = 0; i < PeriodCompareTableColumns.Count; i++)
            {
                var column = PeriodCompareTableColumns[i];
                // Every column gets width 100 whatever its header, and a null column or header
                // gives a null Header.
                columns.Add(new ExcelColumnAttribute { Header = column?.Header?.ToString(), Width = 100 });
            }
            ExcelTabAttribute Configuration = new() { Label = "Сравнение периодов" };
            List<List<string>> csvItems = new();
            for (int i = 0; i < PeriodCompareTable.Count; i++)
            {
                List<string> row = new();
                // Each row takes as many cells as there are grid columns: with 3 columns, cells 0
                // to 2 become 3 strings, and a null cell stays null.
                for (int j = 0; j < PeriodCompareTableColumns.Count; j++)
                {
                    row.Add(PeriodCompareTable[i][j]?.ToString()!);
                }
                csvItems.Add(row);
            }

            // Path-format, access and missing-directory exceptions get their own messages. Any
            // other exception falls to the outer handler, which shows a generic message pointing
            // to the log.
            try
            {
                try
                {
                    _viewer.ExportToXlsx(path, csvItems, Configuration, columns);
                }
                catch (ArgumentException e)
                {
                    _logger.Error($"Некорректный формат пути к каталогу выгрузки: {e.Message}");
                    await _dialogService.ShowError("Некорректный формат пути к каталогу выгрузки.");
                }
                catch (UnauthorizedAccessException e)
                {
                    _logger.Error($"Попытка выполнить несакционированную операцию. {e.Message}");
                    await _dialogService.ShowError($"Доступ к {path} запрещен.");
                }
                catch (DirectoryNotFoundException e)
                {
                    _logger.Error($"Ошибка при попытке найти/создать директорию. {path} {e.Message}");
                    await _dialogService.ShowError($"Не удалось создать директорию {path}. Нет доступа.");
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Ошибка при выполнении выгрузки: {e.Message}");
                await _dialogService.ShowError("Ошибка при выполнении выгрузки. Подробности в файле лога.");
            }

            // Reached once the export attempt ends, whether or not a handler above ran.
            await _dialogService.ShowInformation("Выгрузка завершена");
        }
    }
    #endregion ExportToXlsx

    #endregion RelayCommand

    #region Constructors

    public PeriodCompareLogControlViewModel() : base() 
    {
    }

    #endregion

    /// <summary>
    /// The column collection is emptied before the reference is dropped, so a view still holding
    /// that same instance sees it cleared.
    /// </summary>
    public void Clear()
    {
        PeriodCompareTable = null;
        PeriodCompareTableColumns?.Clear();
        PeriodCompareTableColumns = null;
    }
}
