/*
 * Backs an assertion log view: it holds the loaded log, the selected entry, and that entry's
 * detail and message lists, and it exports the log, or the selected entry's details or messages,
 * to an xlsx file. Setting AssertionLog cascades: it selects the first entry, which fills Details
 * and Messages, and Details in turn marks the error cells in the table held by _data. Selecting a
 * detail highlights that detail's cell in the same table. The three exports share one shape: ask
 * for a save path, set the main view model busy, write on a background task, and report failures
 * through the dialog service and the logger.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs;
public class AssertionLogControlViewModel : XbrlConverterBaseViewModel
{
    /// <summary>
    /// Main view model whose IsBusy and BusyContent the exports switch on and off around their
    /// background work.
    /// </summary>
    private MainViewModel mvm;
    /// <summary>
    /// Both services are resolved from Ioc.Default in field initializers, so they are fetched when
    /// the instance is built, before the constructor body runs.
    /// </summary>
    IDialogService _dialog = Ioc.Default.GetService<IDialogService>();
    IExcelService _xlsx = Ioc.Default.GetService<IExcelService>();

    public AssertionLogControlViewModel(MainViewModel mvm)
    {
        this.mvm = mvm;
    }

    private AsyncRelayCommand? exportAssertionLogToExcelCommand;
    public AsyncRelayCommand ExportAssertionLogToExcelCommand
    {
        // Created lazily on first read and then reused, so bindings see one command instance; the
        // export runs through _uex.Invoke, and CanExport decides whether it can execute.
        get { return exportAssertionLogToExcelCommand ??= new AsyncRelayCommand(() => _uex.Invoke(ExportAssertionLogToExcel), CanExport); }
    }

    private AsyncRelayCommand? exportDetailsToExcelCommand;
    public AsyncRelayCommand ExportDetailsToExcelCommand
    {
        get { return exportDetailsToExcelCommand ??= new AsyncRelayCommand(() => _uex.Invoke(ExportDetailsToExcel), CanExportDetails); }
    }

    private AsyncRelayCommand? exportMessagesToExcelCommand;
    public AsyncRelayCommand ExportMessagesToExcelCommand
    {
        get { return exportMessagesToExcelCommand ??= new AsyncRelayCommand(() => _uex.Invoke(ExportMessagesToExcel), CanExportMessages); }
    }

    public bool CanExport()
    {
        // A null log and an empty log both disable export; the detail and message checks build on
        // this.
        return AssertionLog != null && AssertionLog.Count > 0;
    }

    public bool CanExportDetails()
    {
        // Needs a selected entry with at least one detail; CanExportMessages applies the same test
        // to messages.
        return CanExport() && CurrentAssertionLogEntry != null && CurrentAssertionLogEntry.Details.Count > 0;
    }

    public bool CanExportMessages()
    {
        return CanExport() && CurrentAssertionLogEntry != null && CurrentAssertionLogEntry.Messages.Count > 0;
    }

    public async Task ExportAssertionLogToExcel()
    {
        string sheetName = "Журнал проверки";

        // The fixed sheet name is offered as the default file name; a null or empty result is
        // treated as a cancelled dialog, and nothing happens.
        string fileName = await _dialog.FileSave(sheetName, "xlsx", "Файлы Excel (*.xlsx)|.xlsx");
        if (string.IsNullOrEmpty(fileName)) return;
        // From here on, ExportToXlsx receives the chosen path, not the default name, and the error
        // messages show that path.
        sheetName = fileName;

        try
        {
            try
            {
                mvm.IsBusy = true;
                // StartNew runs the write off the calling thread; awaiting its task rethrows the
                // exception thrown inside it, so the typed catches below can match it.
                await Task.Factory.StartNew(() => _xlsx.ExportToXlsx(sheetName, AssertionLog));
            }
            catch (ArgumentException ex)
            {
                // This catch also takes subclasses of ArgumentException, such as
                // ArgumentNullException. The specific dialogs are awaited before the finally block
                // runs, so IsBusy is still true while they show.
                _logger.Error($"Некорректный формат пути к каталогу выгрузки: {ex.Message}");
                await _dialog.ShowError("Некорректный формат пути к каталогу выгрузки.");
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Error($"Попытка выполнить несакционированную операцию. {ex.Message}");
                await _dialog.ShowError($"Доступ к {sheetName} запрещен.");
                return;
            }
            catch (DirectoryNotFoundException ex)
            {
                // DirectoryNotFoundException is one kind of IOException; any other I/O failure
                // falls through to the outer catch.
                _logger.Error($"Ошибка при попытке найти/создать директорию. {sheetName} {ex.Message}");
                await _dialog.ShowError($"Не удалось создать директорию {sheetName}. Нет доступа.");
                return;
            }
            finally
            {
                // Runs on success and on every caught or uncaught path, so the busy state is
                // cleared before the outer catch shows its dialog.
                mvm.BusyContent = "";
                mvm.IsBusy = false;
            }
        }
        catch (Exception ex)
        {
            // Catches anything the inner block did not, including exceptions raised by the
            // ShowError calls inside the inner catches.
            _logger.Error($"Ошибка при выполнении выгрузки: {ex.Message}");
            await _dialog.ShowError("Ошибка при выполнении выгрузки. Подробности в файле лога.");
            return;
        }
    }

    public async Task ExportDetailsToExcel()
    {
        string sheetName = "Связанные элементы";

        string fileName = await _dialog.FileSave(sheetName, "xlsx", "Файлы Excel (*.xlsx)|.xlsx");
        if (string.IsNullOrEmpty(fileName)) return;
        sheetName = fileName;

        try
        {
            try
            {
                mvm.IsBusy = true;
                await Task.Factory.StartNew(() =>
                {
                    // The entry is read when the task runs, not when the command fired; if the
                    // entry is null by then, the task writes nothing and no error is shown.
                    var exportData = CurrentAssertionLogEntry?.Details;
                    if (exportData != null)
                    {
                        _xlsx.ExportToXlsx(sheetName, exportData);
                    }
                });
            }
            catch (ArgumentException ex)
            {
                _logger.Error($"Некорректный формат пути к каталогу выгрузки: {ex.Message}");
                await _dialog.ShowError("Некорректный формат пути к каталогу выгрузки.");
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Error($"Попытка выполнить несакционированную операцию. {ex.Message}");
                await _dialog.ShowError($"Доступ к {sheetName} запрещен.");
                return;
            }
            catch (DirectoryNotFoundException ex)
            {
                _logger.Error($"Ошибка при попытке найти/создать директорию. {sheetName} {ex.Message}");
                await _dialog.ShowError($"Не удалось создать директорию {sheetName}. Нет доступа.");
                return;
            }
            finally
            {
                mvm.BusyContent = "";
                mvm.IsBusy = false;
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Ошибка при выполнении выгрузки: {ex.Message}");
            await _dialog.ShowError("Ошибка при выполнении выгрузки. Подробности в файле лога.");
            return;
        }
    }

    public async Task ExportMessagesToExcel()
    {
        string sheetName = "Сообщения";

        string fileName = await _dialog.FileSave(sheetName, "xlsx", "Файлы Excel (*.xlsx)|.xlsx");
        if (string.IsNullOrEmpty(fileName)) return;
        sheetName = fileName;

        try
        {
            try
            {
                mvm.IsBusy = true;
                await Task.Factory.StartNew(() =>
                {
                    // Follows the same pattern as the details export, reading Messages from
                    // whichever entry is current when the task runs.
                    var exportData = CurrentAssertionLogEntry?.Messages;
                    if (exportData != null)
                    {
                        _xlsx.ExportToXlsx(sheetName, exportData);
                    }
                });
            }
            catch (ArgumentException ex)
            {
                _logger.Error($"Некорректный формат пути к каталогу выгрузки: {ex.Message}");
                await _dialog.ShowError("Некорректный формат пути к каталогу выгрузки.");
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.Error($"Попытка выполнить несакционированную операцию. {ex.Message}");
                await _dialog.ShowError($"Доступ к {sheetName} запрещен.");
                return;
            }
            catch (DirectoryNotFoundException ex)
            {
                _logger.Error($"Ошибка при попытке найти/создать директорию. {sheetName} {ex.Message}");
                await _dialog.ShowError($"Не удалось создать директорию {sheetName}. Нет доступа.");
                return;
            }
            finally
            {
                mvm.BusyContent = "";
                mvm.IsBusy = false;
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Ошибка при выполнении выгрузки: {ex.Message}");
            await _dialog.ShowError("Ошибка при выполнении выгрузки. Подробности в файле лога.");
            return;
        }
    }

    private List<AssertionLogEntry>? assertionLog;
    public List<AssertionLogEntry>? AssertionLog
    {
        get { return assertionLog; }
        set
        {
            // Assigning the log selects its first entry, or null for an empty or null list, and
            // that selection refills Details and Messages.
            assertionLog = value;
            if (assertionLog != null)
            {
                CurrentAssertionLogEntry = assertionLog.FirstOrDefault();
            }
            else
            {
                CurrentAssertionLogEntry = null;
            }
            OnPropertyChanged(nameof(AssertionLog));
        }
    }
    private AssertionLogEntry? currentAssertionLogEntry;
    public AssertionLogEntry? CurrentAssertionLogEntry
    {
        get { return currentAssertionLogEntry; }
        set
        {
            // Details is assigned before Messages; setting Details also redraws the table's error
            // cells.
            currentAssertionLogEntry = value;
            if (currentAssertionLogEntry != null)
            {
                Details = currentAssertionLogEntry.Details;
                Messages = currentAssertionLogEntry.Messages;
            }
            else
            {
                Details = null;
                Messages = null;
            }
            OnPropertyChanged(nameof(CurrentAssertionLogEntry));
        }
    }

    private AssertionLogDetail? currentAssertionLogDetail;
    public AssertionLogDetail? CurrentAssertionLogDetail
    {
        get { return currentAssertionLogDetail; }
        set
        {
            currentAssertionLogDetail = value;
            // The table highlight is updated before the change notification is raised.
            SetSelectedFormulaErrorCell();
            OnPropertyChanged(nameof(CurrentAssertionLogDetail));
        }
    }
    private List<AssertionLogDetail>? details;
    public List<AssertionLogDetail>? Details
    {
        get { return details; }
        set
        {
            details = value;
            // Every assignment, including null, re-marks or clears the error cells in the table.
            SetFormulaErrorCells();
            OnPropertyChanged(nameof(Details));
        }
    }

    private List<AssertionLogMessage>? messages;
    public List<AssertionLogMessage>? Messages
    {
        get { return messages; }
        set
        {
            messages = value;
            OnPropertyChanged(nameof(Messages));
        }
    }

    public void ClearAll()
    {
        // Setting AssertionLog to null already cascades to the entry, Details and Messages; the
        // repeated assignments raise their notifications again, and CurrentAssertionLogDetail,
        // which the cascade leaves alone, is reset here.
        AssertionLog = null;
        CurrentAssertionLogEntry = null;
        Details = null;
        CurrentAssertionLogDetail = null;
        Messages = null;
    }

    private TableIndexerXbrlCell? selectedFormulaErrorIndex;

    public TableIndexerXbrlCell? SelectedFormulaErrorIndex
    {
        get { return selectedFormulaErrorIndex; }
        set
        {
            selectedFormulaErrorIndex = value;
            OnPropertyChanged(nameof(SelectedFormulaErrorIndex)); 
        }
    }
    public void SetSelectedFormulaErrorCell()
    {
        // Without a table nothing changes, including SelectedFormulaErrorIndex, which then keeps
        // its previous value.
        if (_data.Table != null)
        {
            if (CurrentAssertionLogDetail == null)
            {
                _data.Table.ClearSelectedFormulaErrorCell();
                SelectedFormulaErrorIndex = null;
                return;
            }
            // The table and SelectedFormulaErrorIndex both receive the same CellIndex from the
            // selected detail.
            _data.Table.SetSelectedFormulaErrorCell(CurrentAssertionLogDetail.CellIndex);
            SelectedFormulaErrorIndex = CurrentAssertionLogDetail.CellIndex;
        }
    }

    public void SetFormulaErrorCells()
    {
        if (_data.Table != null)
        {
            if (Details == null)
            {
                _data.Table.ClearFormulaErrorCells();
                return;
            }

            // Only details tied to both a concept and a context yield a cell; for example, three
            // details where one lacks a context give two cell indexes. The list is passed whole,
            // so the table gets one call for each change of Details.
            var cellIndexes = Details
                .Where(p => p.LogConcept != null && p.LogContext != null)
                .Select(p => p.CellIndex).ToList();

            _data.Table.SetFormulaErrorCells(cellIndexes);
        }
    }
}
