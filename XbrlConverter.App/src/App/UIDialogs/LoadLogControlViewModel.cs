/*
 * Holds the CSV and Excel load logs for display. It refreshes them from the main view model
 * whenever a data file finishes loading, with or without error, and clears them when the package
 * is reset. Two commands export either log to an .xlsx file. Each asks for a path through the
 * dialog service, marks the main view model busy, writes the records on a background task, and
 * reports path, access and other failures through the logger and an error dialog. IsExcel is a
 * separate bindable flag.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq.Expressions;

using log4net.Repository.Hierarchy;
using NPOI.OpenXmlFormats.Dml.WordProcessing;

using XbrlConverter.Model;
using XbrlConverter.Instance;
using XbrlConverter.App.Messages;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.App.UIDialogs
{
    public class LoadLogControlViewModel : XbrlConverterBaseViewModel
                                            , IRecipient<PackageSetNullMessage>
                                            , IRecipient<DataFileLoadedErrorMessage>
                                            , IRecipient<DataFileLoadedMessage>
    {
        /// <summary>
        /// Main view model that supplies the load-log lists when a load message arrives and whose
        /// busy indicator is driven during export.
        /// </summary>
        protected MainViewModel? _mvm;

        public LoadLogControlViewModel(MainViewModel mvm)
            : base()
        {
            _mvm = mvm;
        }

        public void Receive(PackageSetNullMessage message)
        {
            // Assigning null raises change notifications for both lists, and the getters then hand
            // out a fresh empty list, so bound views and the export commands' Count > 0 checks see
            // zero records rather than null.
            LogLoadCsv = null;
            LogLoadXlsx = null;
        }

        public void Receive(DataFileLoadedErrorMessage message)
        {
            // Copies the main view model's list references, not their records, so both view models
            // point at the same lists.
            LogLoadCsv = _mvm.LogLoadCsv;
            LogLoadXlsx = _mvm.LogLoadXlsx;
        }

        public void Receive(DataFileLoadedMessage message)
        {
            LogLoadCsv = _mvm.LogLoadCsv;
            LogLoadXlsx = _mvm.LogLoadXlsx;
        }

        private List<LogLoadCsvRecord>? _logLoadCsv;
        /// <summary>
        /// The getter lazily creates an empty list when the field is null, so readers get a list
        /// even after a null assignment; adding to the returned list raises no property change,
        /// only replacing it does.
        /// </summary>
        public List<LogLoadCsvRecord> LogLoadCsv
        {
            get
            {
                if (_logLoadCsv == null) _logLoadCsv = new List<LogLoadCsvRecord>();
                return _logLoadCsv;
            }
            set
            {
                _logLoadCsv = value;
                OnPropertyChanged(nameof(LogLoadCsv));
            }
        }

        private List<LogLoadXlsxRecord>? _logLoadXlsx;
        public List<LogLoadXlsxRecord> LogLoadXlsx
        {
            get
            {
                if (_logLoadXlsx == null) _logLoadXlsx = new List<LogLoadXlsxRecord>();
                return _logLoadXlsx;
            }
            set
            {
                _logLoadXlsx = value;
                OnPropertyChanged(nameof(LogLoadXlsx));
            }
        }


        #region SaveCsvLoadLogToXlsx

        private AsyncRelayCommand? saveCsvLoadLogToXlsxCommand;
        /// <summary>
        /// Created once on first access; can-execute is true only when the CSV log holds at least
        /// one record, e.g. false right after a package reset empties it.
        /// </summary>
        public AsyncRelayCommand SaveCsvLoadLogToXlsxCommand =>
            saveCsvLoadLogToXlsxCommand
            ?? (saveCsvLoadLogToXlsxCommand = new AsyncRelayCommand(
                () => _uex.Invoke(SaveCsvLoadLogToXlsx),
                () => LogLoadCsv.Count > 0));

        /// <summary>
        /// Asks for a target path, then writes the CSV log rows to an Excel workbook; a cancelled
        /// dialog giving a null or empty path ends the method without touching the busy state.
        /// </summary>
        private async Task SaveCsvLoadLogToXlsx()
        {
            string file = await SingletonDialogService.FileSave("Журнал загрузки", "xlsx", "Файлы Excel (*.xlsx)|.xlsx");
            if (!string.IsNullOrEmpty(file))
            {
                // The outer catch handles anything the inner catches do not, such as other IO
                // errors, plus any exception thrown while showing an inner error dialog; by then
                // the inner finally has already cleared the busy state.
                try
                {
                    try
                    {
                        // Busy state is set before the background work and cleared in finally, so
                        // the indicator is reset both on success and on a thrown exception.
                        _mvm.IsBusy = true;
                        _mvm.BusyContent = "Выгрузка в Excel";

                        // Runs the export as a separate task so the awaiting caller is not held
                        // while the workbook is written; exceptions from the delegate resurface at
                        // this await and reach the catches below.
                        await Task.Factory.StartNew(() =>
                        {
                            if (this.LogLoadCsv != null)
                            {
                                SingletonExcelService.ExportToXlsx<LogLoadCsvRecord>(file, this.LogLoadCsv);
                            }
                        });
                    }
                    catch (ArgumentException ex)
                    {
                        _logger.Error($"Некорректный формат пути к каталогу выгрузки: {ex.Message}");
                        await SingletonDialogService.ShowError("Некорректный формат пути к каталогу выгрузки.");
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _logger.Error($"Попытка выполнить несакционированную операцию. {ex.Message}");
                        await SingletonDialogService.ShowError($"Доступ к {file} запрещен.");
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        _logger.Error($"Ошибка при попытке найти/создать директорию. {file} {ex.Message}");
                        await SingletonDialogService.ShowError($"Не удалось создать директорию {file}. Нет доступа.");
                    }
                    finally
                    {
                        _mvm.BusyContent = "";
                        _mvm.IsBusy = false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Ошибка при выполнении выгрузки: {ex.Message}");
                    await SingletonDialogService.ShowError("Ошибка при выполнении выгрузки. Подробности в файле лога.");
                }
            }
        }
        #endregion SaveCsvLoadLogToXlsx

        #region SaveXlsxLoadLogToXlsx

        private AsyncRelayCommand? saveXlsxLoadLogToXlsxCommand;
        /// <summary>
        /// Same lazy pattern as the CSV command, enabled only when the Excel load log has at least
        /// one record.
        /// </summary>
        public AsyncRelayCommand SaveXlsxLoadLogToXlsxCommand =>
            saveXlsxLoadLogToXlsxCommand
            ?? (saveXlsxLoadLogToXlsxCommand = new AsyncRelayCommand(
                () => _uex.Invoke(SaveXlsxLoadLogToXlsx),
                () => LogLoadXlsx.Count > 0));

        /// <summary>
        /// Mirrors the CSV export, writing the Excel load log records with the same busy handling
        /// and error reporting.
        /// </summary>
        private async Task SaveXlsxLoadLogToXlsx()
        {
            string file = await SingletonDialogService.FileSave("Журнал загрузки", "xlsx", "Файлы Excel (*.xlsx)|.xlsx");
            if (!string.IsNullOrEmpty(file))
            {
                try
                {
                    try
                    {
                        _mvm.IsBusy = true;
                        _mvm.BusyContent = "Выгрузка в Excel";

                        await Task.Factory.StartNew(() =>
                        {
                            if (this.LogLoadCsv != null)
                            {
                                SingletonExcelService.ExportToXlsx<LogLoadXlsxRecord>(file, this.LogLoadXlsx);
                            }
                        });
                    }
                    catch (ArgumentException ex)
                    {
                        _logger.Error($"Некорректный формат пути к каталогу выгрузки: {ex.Message}");
                        await SingletonDialogService.ShowError("Некорректный формат пути к каталогу выгрузки.");
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _logger.Error($"Попытка выполнить несакционированную операцию. {ex.Message}");
                        await SingletonDialogService.ShowError($"Доступ к {file} запрещен.");
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        _logger.Error($"Ошибка при попытке найти/создать директорию. {file} {ex.Message}");
                        await SingletonDialogService.ShowError($"Не удалось создать директорию {file}. Нет доступа.");
                    }
                    finally
                    {
                        _mvm.BusyContent = "";
                        _mvm.IsBusy = false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Ошибка при выполнении выгрузки: {ex.Message}");
                    await SingletonDialogService.ShowError("Ошибка при выполнении выгрузки. Подробности в файле лога.");
                }
            }
        }
        #endregion SaveXlsxLoadLogToXlsx

        private bool isExcel;
        /// <summary>
        /// Bindable flag that raises a change notification on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsExcel
        {
            get { return isExcel; }
            set
            {
                isExcel = value;
                OnPropertyChanged(nameof(IsExcel));
            }
        }
    }
}
