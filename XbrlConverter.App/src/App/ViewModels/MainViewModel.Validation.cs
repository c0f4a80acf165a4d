/*
 * Runs formula (assertion) validation for the loaded package, the XBRL-CSV validation state shown
 * in the main window, export of the reporting package, and the startup and close prompts.
 * ValidateInstanceCommandExecute saves the package to a temporary file and runs
 * PerformFormulaValidation beside table indexing on background tasks. The failed assertions are
 * kept in AssertionsLog, then parsed into the assertion log control and cleared. For CSV checks,
 * the Validator raises progress through ProgressXbrlCsv and IsValidationRunning, which drive the
 * busy overlay, the percent bar and the pinning of the CSV log panel. OnClosing keeps the
 * cancelClose field so that closing goes through one confirmation round before the window shuts.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HanumanInstitute.MvvmDialogs;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Facade;
using XbrlAssertionNet.Log;
using XbrlConverter.App.Helpers;
using XbrlConverter.App.Messages;
using XbrlConverter.App.UIDialogs.CsvXmlValidationDlg;
using XbrlConverter.App.UIDialogs.InformationProgramDlg;
using XbrlConverter.App.UIDialogs.SettingsDlg;
using XbrlConverter.App.UIDialogs.TaxonomyUpdateDlg;
using XbrlConverter.App.UIDialogs.UpdateProgramDlg;
using XbrlConverter.App.UIDialogs.ValidateDlg;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.XbrlCsv;
using LogLevelEnum = XbrlConverter.Services.LogLevelEnum;

namespace XbrlConverter.App.ViewModels
{
    /// <summary>
    /// The view model for the main program dialog.
    /// </summary>
    public sealed partial class MainViewModel : XbrlConverterBaseViewModel,
        ICloseable, IViewClosing,
        IRecipient<PackageLoadedMessage>, IRecipient<PackageModifiedMessage>, IRecipient<InstanceCreatedMessage>,
        IRecipient<InstanceSavedMessage>, IRecipient<InstanceLoadedMessage>, IRecipient<PackageSetNullMessage>,
        IRecipient<TaxonomyInfoLoadedMessage>, IRecipient<BusyStatusChangedMessage>, IRecipient<TreePeriodCreatedMessage>,
        IRecipient<TreePeriodDeletedMessage>, IRecipient<TreePeriodChangedMessage>, IRecipient<OpenDimensionMemberCreatedMessage>,
        IRecipient<OpenDimensionMemberDeletedMessage>, IRecipient<DataFileLoadedMessage>, IRecipient<TableFilterRejectedMessage>,
        IRecipient<TableFilterAppliedMessage>, IRecipient<TableReportSelectedMessage>, IRecipient<AxisZSelectedMessage>,
        IRecipient<PeriodParametersChangedMessage>, IRecipient<TableTupleDeletedMessage>, IRecipient<TableTupleCreatedMessage>,
        IRecipient<TableCellValueChangedMessage>, IRecipient<UserEnterModeChangedMessage>, IRecipient<TreeFilterAppliedMessage>,
        IRecipient<CustomFilterChangedMessage>, IRecipient<DefaultFilterChangedMessage>, IRecipient<TreePeriodVisibleChangedMessage>,
        IRecipient<TreeItemExpandChangedMessage>, IRecipient<OpenDimensionMemberChangedMessage>
    {
        #region Public Properties

        /// <summary>
        /// Every assignment raises a change notification, even when the same list is assigned
        /// again. Changes made inside the list raise none.
        /// </summary>
        public List<Unit> AllUnits
        {
            get => _allUnits;
            set
            {
                _allUnits = value;
                OnPropertyChanged(nameof(AllUnits));
            }
        }

        /// <summary>
        /// Returns false on Linux and true on every other platform, going only by
        /// IsOsPlatformLinux.
        /// </summary>
        public override bool IsCustomTemplate
        {
            get
            {
                if (IsOsPlatformLinux)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        
        #endregion

        #region Commands

        /// <summary>
        /// Built once and cached in the field. It can run only while no CSV validation is in
        /// progress, and the dialog it opens goes through _uex.Invoke.
        /// </summary>
        public AsyncRelayCommand ValidateXbrlCsvCommand =>
            validateXbrlCsvCommand ??= new AsyncRelayCommand(
                () => _uex.Invoke(ValidateXbrlCsv),
                () => !IsValidationRunning);

        /// <summary>
        /// Enabled only while a validation runs. The validator is asked to stop only after the user
        /// confirms in a dialog.
        /// </summary>
        public AsyncRelayCommand StopXbrlCsvCheckCommand =>
            stopXbrlCsvCheckCommand ??= new AsyncRelayCommand(
                async () =>
                {
                    if (await SingletonDialogService.AskUser("Остановить проверку?")) 
                    {
                        Validator.StopValidation();
                    } 
                },
                () => IsValidationRunning);

        /// <summary>
        /// Export to Excel needs a finished run (no validation in progress) and at least one item
        /// in XbrlCsvLog.
        /// </summary>
        public RelayCommand ExcelXbrlCsvCheckCommand =>
            excelXbrlCsvCheckCommand ??= new RelayCommand(
                () => ExportXbrlCsvLogToExcel(),
                () => !IsValidationRunning && XbrlCsvLog.Count > 0);

        public RelayCommand AppLogExcelXbrlCsvCheckCommand =>
            appLogXbrlCsvCheckCommand ??= new RelayCommand(
                () => OpenAppLogXbrlCsvLog(),
                () => !IsValidationRunning);

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Runs on a background task. Failed assertions end up in AssertionsLog, and their count
        /// goes into messagesCount. Cancellation is rethrown to the caller after the partial
        /// results are stored. Any other exception is handed back through internalException instead
        /// of being thrown. Because the parameters are out, the caller's variables already hold the
        /// partial count when the cancellation reaches it.
        /// </summary>
        private void PerformFormulaValidation(out int messagesCount, out Exception internalException, HashSet<string> selectedformulaitems)
        {
            internalException = null;
            messagesCount = 0;

            // Сохраним пакет во временный файл и получим путь к файлу.
            var packageFilePath = SavePackageToTemp();

            // SavePackageToTemp runs before this try, so if saving fails there is no file for the
            // finally block to delete.
            try
            {
                // Получим таймаут процесса проверки формул в секундах.
                long timeout = -1;
                // The setting is read in minutes and converted to seconds, so 5 becomes 300. When
                // the option is off, the value stays -1.
                if (_config.GetConfigurationValue<bool>("IsFormulaEvaluationTimeoutSet"))
                {
                    timeout = _config.GetConfigurationValue<long>("FormulaEvaluationTimeout") * 60;
                }

                // The evaluator callbacks can run concurrently. Counters are therefore changed
                // only through Interlocked, the executing-id set only under its lock, and failures
                // go into a ConcurrentBag.
                var assertionsTotalCount = 0;
                var assertionsFailedCount = 0;
                var assertionsExecutionStartedCount = 0;
                var assertionsExecutedCount = 0;
                var assertionsExecuting = new HashSet<string>();
                var assertionsFailed = new ConcurrentBag<AssertionEvaluationResult>();

                // UI-bound properties are updated through the dispatcher. Queued lambdas read the
                // shared counters when they run, not when they are queued, so they show the latest
                // values.
                _dispatcher.InvokeAsync(() => OperationAdditionalInfo = $"Запуск проверки");

                try
                {
                    // Only assertions whose Id is in selectedformulaitems are evaluated. A null
                    // set means every assertion is evaluated.
                    AssertionEvaluator.Create(_data.TaxonomyInfo.Taxonomy, packageFilePath)
                        .WithAssertionFilter(p => selectedformulaitems == null || selectedformulaitems.Contains(p.Id))
                        .WithTimeout(timeout)
#pragma warning disable CS0618 // Тип или член устарел
                        .WithParameterValues(_data.TaxonomyInfo.Taxonomy.Parameters.Where(p =>
                                p.Name.Name.StartsWith("local") && p.Name.Name.EndsWith("address"))
                            .ToDictionary(p => p.Name, p => p.GetValue(_data.TaxonomyInfo)))
#pragma warning restore CS0618 // Тип или член устарел
                        .WithCancellationToken(CurentAsyncOperationCancellationTokenSource)
                        .WithBeforeStartAssertionsEvaluationAction(p =>
                        {
                            // Stored so the after-assertion callback can compute a percentage from
                            // it.
                            assertionsTotalCount = p.Count;

                            _dispatcher.InvokeAsync(() =>
                                OperationAdditionalInfo = $"Запуск проверки {assertionsTotalCount} формул");
                        })
                        .WithBeforeAssertionEvaluationAction(p =>
                        {
                            // The started counter works as the number of assertions currently
                            // running. It goes up here and back down in the after-assertion
                            // callback.
                            Interlocked.Add(ref assertionsExecutionStartedCount, 1);

                            var assertionsExecutingStr = "";

                            lock (assertionsExecuting)
                            {
                                assertionsExecuting.Add(p.Id);

                                // The sorted snapshot is taken inside the lock, so the HashSet is
                                // never enumerated while another thread changes it.
                                assertionsExecutingStr = string.Join("\n", assertionsExecuting.OrderBy(a => a));
                            }

                            _dispatcher.InvokeAsync(() =>
                                OperationAdditionalInfo = $"Проверяются {assertionsExecutionStartedCount} {TextUtils.GetNoun(assertionsExecutionStartedCount, "формула", "формулы", "формул")}:\n" 
                                                          + assertionsExecutingStr);
                        })
                        .WithAfterAssertionEvaluationAction(p =>
                        {
                            Interlocked.Add(ref assertionsExecutionStartedCount, -1);
                            Interlocked.Add(ref assertionsExecutedCount, 1);

                            var assertionsExecutingStr = "";

                            lock (assertionsExecuting)
                            {
                                assertionsExecuting.Remove(p.Id);

                                assertionsExecutingStr = string.Join("\n", assertionsExecuting.OrderBy(a => a));
                            }

                            _dispatcher.InvokeAsync(() =>
                            {
                                // Truncated, not rounded. For example, 7 of 30 done gives 100*7/30
                                // = 23.33, which shows as 23.
                                ProgressValue = Math.Truncate((100d * assertionsExecutedCount) / assertionsTotalCount);

                                BusyContent = $"Проверка формул (проверено {assertionsExecutedCount} из {assertionsTotalCount})";
                                OperationAdditionalInfo = $"Проверяются {assertionsExecutionStartedCount} {TextUtils.GetNoun(assertionsExecutionStartedCount, "формула", "формулы", "формул")}:\n" 
                                                          + assertionsExecutingStr;
                            });
                        })
                        .WithAfterFinishAssertionsEvaluationAction(_ =>
                        { 
                            _dispatcher.InvokeAsync(() =>
                            {
                                ProgressValue = 100;

                                BusyContent = "Формирование журнала проверки";
                                OperationAdditionalInfo = "Проверка завершена";
                            });
                        })
                        .Evaluate(p =>
                        {
                            // Only failed results are kept. Any other evaluation result is
                            // dropped.
                            if (p.EvaluationResult == EvaluationResultEnum.Failed)
                            {
                                assertionsFailed.Add(p);
                                Interlocked.Add(ref assertionsFailedCount, 1);
                            }
                        });

                    AssertionsLog = assertionsFailed.ToImmutableList();

                    messagesCount = assertionsFailedCount;
                }
                catch (OperationCanceledException opc)
                {
                    // Keeps the results gathered before cancellation so the caller can still parse
                    // and report them.
                    AssertionsLog = assertionsFailed.ToImmutableList();

                    messagesCount = assertionsFailedCount;

                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                internalException = e;
            }
            finally
            {
                // The temporary package file is deleted whether validation succeeds, fails or is
                // cancelled.
                File.Delete(packageFilePath);
            }
        }
        
        private async Task ValidateInstanceCommandWindowExecute()
        {
            await SingletonDialogService.ShowDialogWindow<ValidateControlViewModel>(this);
        }

        /// <summary>
        /// Stops early with a message when there is no package or no fact has a value. Before
        /// validating, it offers to save a changed package that was opened in package mode.
        /// </summary>
        public async Task ValidateInstanceCommandExecute(HashSet<string> selectedformulaitems)
        {
            if (Package == null)
            {
                 await SingletonDialogService.ShowError("Не найден пакет.");
                return;
            }
            
            if (Package.XBRLInstance.Facts.Any() == false)
            {
                await SingletonDialogService.ShowInformation("Не заполнено ни одного значения показателя. Проверка формул не будет произведена.");
                return;
            }

            // если пакет не сохранён, то предложить сначала его сохранить
            if (Package != null && Package.OpenMode == OpenModeEnum.package && Package.IsChanged)
            {
                if (await SingletonDialogService.AskUser($"Пакет \"{Package.Name}\" не сохранен, сохранить?"))
                {
                    _pkg.SavePackage(true);
                }
            }

            int messagesCount = 0;

            try
            {
                Exception internalException = null;

                AsyncOperationInit("Проверка формул", "Вы действительно хотите прервать операцию проверки?", true, true, true);

                var stopWatch = new Stopwatch();
                stopWatch.Start();

                // Table indexing is needed only once and runs alongside validation. It is skipped
                // when the index is already built.
                var indexTask = new Task(() =>
                {
                    if (!_data.ConceptContextToTableIndex.TablesIndexed)
                    {
                        _data.ConceptContextToTableIndex.IndexTables();
                    }
                }, CurentAsyncOperationCancellationTokenSource.Token);
                
                var validationTask = new Task(() =>
                {
                    PerformFormulaValidation(out messagesCount, out internalException, selectedformulaitems);
                }, CurentAsyncOperationCancellationTokenSource.Token);

                await Task.Factory.StartNew(() =>
                {
                    indexTask.Start();
                    validationTask.Start();

                    // Both tasks are allowed to finish first. If cancellation happens, an
                    // OperationCanceledException is thrown, and the catch below still parses
                    // whatever partial log PerformFormulaValidation stored.
                    Task.WhenAll(indexTask, validationTask).ContinueWith(_ => { }).Wait();
                    CurentAsyncOperationCancellationTokenSource.Token.ThrowIfCancellationRequested();
                    Task.WaitAll(new []{indexTask, validationTask});

                    BusyContent = $"Формирование журнала проверки";

                    // The log is parsed here only on the normal path. On cancellation, the catch
                    // below parses it.
                    ShowLastAssertionsEvaluationLogCommandExecute();
                }, CurentAsyncOperationCancellationTokenSource.Token);

                // An error inside validation is logged and shown, and the method returns before
                // the timing and summary dialog. AsyncOperationFinish still runs in the finally
                // block.
                if (internalException != null)
                {
                    _log.Write(internalException.Message,
                        LogLevelEnum.Error, internalException);
                    await SingletonDialogService.ShowError(internalException.Message);
                    return;
                }

                stopWatch.Stop();
                var ts = stopWatch.Elapsed;
            
                string elapsedTimeString;
            
                // Shows only the largest non-zero units. For example, 1 h 2 min 3 s gives "1 час 2
                // мин 3 сек", and a run under one second shows only milliseconds, such as "450
                // мсек".
                if (ts.Days > 0)
                {
                    elapsedTimeString = $"{ts.Days} дней {ts.Hours} час {ts.Minutes} мин {ts.Seconds} сек";
                }
                else if (ts.Hours > 0)
                {
                    elapsedTimeString = $"{ts.Hours} час {ts.Minutes} мин {ts.Seconds} сек";
                }
                else if (ts.Minutes > 0)
                {
                    elapsedTimeString = $"{ts.Minutes} мин {ts.Seconds} сек";
                }
                else if (ts.Seconds > 0)
                {
                    elapsedTimeString = $"{ts.Seconds} сек";
                }
                else
                {
                    elapsedTimeString = $"{ts.Milliseconds} мсек";
                }

                if (messagesCount > 0)
                {
                    // Resetting to an empty string first makes the second assignment a change of
                    // value, even when the log tab was already the focused one.
                    FocusedTab = "";
                    FocusedTab = "AssertionLogTool";
                    await SingletonDialogService.ShowInformation($"Проверка завершена за {elapsedTimeString}. Обнаружены {messagesCount} " +
                                                   $"{TextUtils.GetNoun(messagesCount, "ошибка", "ошибки", "ошибок")}. Подробности в окне \"Журнал проверки\"");
                }
                else
                {
                    await SingletonDialogService.ShowInformation($"Проверка завершена за {elapsedTimeString}. Ошибок не выявлено.");
                }
            }
            catch (OperationCanceledException)
            {
                // messagesCount here holds the partial failure count that PerformFormulaValidation
                // wrote through its out parameter before rethrowing.
                ShowLastAssertionsEvaluationLogCommandExecute();

                _log.Write($"Проверка прервана пользователем.",
                    LogLevelEnum.Info, null);

                if (messagesCount > 0)
                {
                    FocusedTab = "";
                    FocusedTab = "AssertionLogTool";
                    await SingletonDialogService.ShowInformation($"Проверка прервана пользователем. Результаты могут быть неполными. Обнаружены {messagesCount} " +
                                                   $"{TextUtils.GetNoun(messagesCount, "ошибка", "ошибки", "ошибок")}. Подробности в окне \"Журнал проверки\"");
                }
                else
                {
                    await SingletonDialogService.ShowInformation($"Проверка прервана пользователем. Ошибок не выявлено.");
                }
            }
            finally
            {
                AsyncOperationFinish();
            }
        }

        private void ShowLastAssertionsEvaluationLogCommandExecute()
        {
            if (Package == null)
            {
                return;
            }
            
            // The raw results are parsed into the log control's model. AssertionsLog is then set
            // to null, so the results are not kept twice.
            AssertionLogControlVM.AssertionLog = AssertionLogParser.Parse(AssertionsLog, _data, this);
            AssertionsLog = null;
        }
  
        private async Task ExitCommandExecute()
        {
            CloseDialog();
        }

        private async Task SetSettingsCommandExecute()
        {
            await SingletonDialogService.ShowDialogWindow<SettingsControlViewModel>(this);
        }

        /// <summary>
        /// Offers to save changed data, asks for a target folder starting at PathForPackage, and
        /// exports on a background task. If the folder dialog returns null or an empty string, the
        /// method returns without exporting.
        /// </summary>
        public async Task СreateReportingPackegeCommandExecute()
        {
            try
            {
                if (_data.Package.IsChanged == true)
                {
                    if (await SingletonDialogService.AskUser("Данные пакета изменены. Сохранить данные перед формированием пакета отчетности?"))
                    {
                        _pkg.SavePackage(true);
                    }
                }

                string path = Package.PathForPackage;

                var folder = await SingletonDialogService.FolderOpen(path, "Выберите каталог для создания файла.");
                if (string.IsNullOrEmpty(folder))
                {
                    return;
                }
                else
                {
                    path = folder;
                }
                bool repeat = true;
                bool overwrite = false;
                IsBusy = true;
                BusyContent = "Идет создание пакета отчетности";
                // The first attempt never overwrites. If the file exists and the user agrees, the
                // loop retries once with overwrite set. If the user refuses, the method returns,
                // and the finally block clears IsBusy.
                do // перезапись файла
                {
                    try
                    {
                        await Task.Factory.StartNew(() => _pkg.ExportPackageFile(path, overwrite));
                        repeat = false; // прошло без исключения, всё ок.
                    }
                    catch (FileAlreadyExistsException fae)
                    {
                        if (await SingletonDialogService.AskUser($"Файл {fae.FileName} уже существует. Перезаписать существующий файл?"))
                        {
                            overwrite = true;
                        }
                        else
                        {
                            return;
                        }
                    }
                } while (repeat);
                IsBusy = false;
                // After export, the folder is opened with explorer.exe under WINDIR on Windows, or
                // handed to the shell on Linux. Other platforms get no prompt.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (await SingletonDialogService.AskUser($"Пакет отчетности сформирован. Открыть каталог с файлом?"))
                    {
                        Process.Start(Environment.GetEnvironmentVariable("WINDIR") + @"\explorer.exe", path);
                    }
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    if (await SingletonDialogService.AskUser($"Пакет отчетности сформирован. Открыть каталог с файлом?"))
                    {
                        var proc = new Process
                        {
                            StartInfo = new ProcessStartInfo
                            {
                                FileName = path,
                                UseShellExecute = true
                            }
                        };
                        proc.Start();
                    }
                }
            }
            catch (FileNotFoundException fnfe)
            {
                _logger.Error("Ошибка во время создания пакета отчетности.", fnfe);
                await SingletonDialogService.ShowError("Пакет отчетности не сформирован.\r\nПричина :" +
                                         $"\r\nНе найден файл {fnfe.FileName}. Пакет не может быть сформирован.");
            }
            catch (Exception ex)
            {
                _logger.Error("Ошибка во время создания пакета отчетности.", ex);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task UpdateProgramCommandExecute()
        {
            await SingletonDialogService.ShowDialogWindow<UpdateProgramControlViewModel>(this);
        }

        private async Task HelpProgramCommandExecute()
        {
            await SingletonDialogService.ShowDialogWindow<InformationProgramControlViewModel>(this);
        }

        public bool IsAnyTaxonomyLoaded()
        {
            return _pkg.IsTaxonomyLoaded(""); // сообщение выводить не нужно
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await. It offers the taxonomy
        /// update dialog only when _pkg reports no taxonomy loaded.
        /// </summary>
        public override async void OnLoaded()
        {
            if (IsAnyTaxonomyLoaded() == false)
            {
                if (await SingletonDialogService.AskUser("Нет ни одной загруженной таксономии. Загрузить таксономию?"))
                {
                    await SingletonDialogService.ShowDialogWindow<TaxonomyUpdateControlViewModel>(this);
                }
            }
        }

        public async Task OnClosingAsync(CancelEventArgs e)
        {
           
        }

        /// <summary>
        /// e.Cancel is set before the first await, because an async void handler returns at that
        /// point and the window reads Cancel then. While cancelClose is true, closing is cancelled
        /// and the user is asked. Once the user confirms and does not choose Cancel, the flag
        /// becomes false, the configuration is saved, the validation process is killed and
        /// CloseDialog is called. A later closing call then sees false and is not cancelled.
        /// </summary>
        public async void OnClosing(CancelEventArgs e)
        {
            e.Cancel = cancelClose;
            if (cancelClose)
            {
                if (await SingletonDialogService.AskUser("Вы уверены, что хотите выйти из программы?"))
                {
                    // если пакет не сохранён, то предложить сначала его сохранить
                    if (Package != null && Package.OpenMode == OpenModeEnum.package && Package.IsChanged)
                    {
                        switch (await SingletonDialogService.AskUserYesNoCancel($"Пакет \"{Package.Name}\" не сохранен, сохранить?"))
                        {
                            case MessageBoxResult.Yes:
                                _pkg.SavePackage(true);
                                cancelClose = false;
                                break;
                            case MessageBoxResult.No:
                                cancelClose = false;
                                break;
                            case MessageBoxResult.Cancel:
                                cancelClose = true;
                                break;
                        }
                    }
                    else
                    {
                        cancelClose = false;
                    }

                    if (cancelClose == false)
                    {
                        _config.Save();
                        Validator.KillValidationProcess();
                        CloseDialog();
                    }
                }
                else
                {
                    // When the user declines to exit, the flag stays true, so the next close
                    // attempt asks again.
                    cancelClose = true;
                }
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Opens the CSV/XML validation dialog with this view model passed to it as the owner.
        /// </summary>
        private async Task ValidateXbrlCsv()
        {
            var vm = new CsvXmlValidationDlgViewModel(this);
            await SingletonDialogService.ShowDialogWindow(this, vm);
        }

        #endregion

        #region XbrlCsvValidation
        /// <summary> Объект для валидации </summary>
        public IXbrlCsvValidator Validator => _validator ??= Ioc.Default.GetService<IXbrlCsvValidator>();

        /// <summary>
        /// Starting a run saves the current pin state of the CSV log panel and forces the panel
        /// pinned and active. Stopping restores the saved pin state, clears busy and resets the
        /// percent. This depends on true and false being set in turn: a second true in a row would
        /// save the already forced pin.
        /// </summary>
        public bool IsValidationRunning
        {
            get => isValidationRunning;
            set
            {
                isValidationRunning = value;

                if (IsValidationRunning)
                {
                    saveIsPinnedXbrlCsvLog = IsPinnedXbrlCsvLog;
                    IsPinnedXbrlCsvLog = true;
                    IsActiveXbrlCsvLog = true;
                }
                else
                {
                    IsBusy = false;
                    ProgressXbrlCsvPercent = 0;
                    IsPinnedXbrlCsvLog = saveIsPinnedXbrlCsvLog;
                }

                OnPropertyChanged(nameof(this.IsValidationRunning));
            }
        }

        public bool IsPinnedXbrlCsvLog
        {
            get => isPinnedXbrlCsvLog;
            set
            {
                isPinnedXbrlCsvLog = value;
                OnPropertyChanged(nameof(this.IsPinnedXbrlCsvLog));
            }
        }

        public bool IsActiveXbrlCsvLog
        {
            get => isActiveXbrlCsvLog;
            set
            {
                isActiveXbrlCsvLog = value;
                OnPropertyChanged(nameof(this.IsActiveXbrlCsvLog));
            }
        }

        public int ProgressXbrlCsvPercent
        {
            get => progressXbrlCsvPercent;
            set
            {
                progressXbrlCsvPercent = value;
                OnPropertyChanged(nameof(this.ProgressXbrlCsvPercent));
            }
        }

        public string ProgressXbrlCsvInfo
        {
            get => progressXbrlCsvInfo;
            set
            {
                progressXbrlCsvInfo = value;
                OnPropertyChanged(nameof(this.ProgressXbrlCsvInfo));
            }
        }

        /// <summary>
        /// Each status value maps to the busy text and the percent bar. Start, Finish and Stop keep
        /// the overlay busy. Cancelled clears the overlay. Any other status with rows counted shows
        /// row progress and clears the busy overlay. Assigning null resets the percent to 0.
        /// </summary>
        public ProgressStatus ProgressXbrlCsv
        {
            get => progressXbrlCsv;
            set
            {
                progressXbrlCsv = value;
                if (progressXbrlCsv != null)
                {
                    if (progressXbrlCsv.Status == ProgressStatusEnum.Start)
                    {
                        BusyContent = "Запуск проверки";
                        IsBusy = true;
                        ProgressXbrlCsvPercent = 0;
                        return;
                    }

                    if (progressXbrlCsv.Status == ProgressStatusEnum.Finish)
                    {
                        BusyContent = "Завершение проверки";
                        IsBusy = true;
                        ProgressXbrlCsvPercent = 100;
                        return;
                    }
                    
                    if (progressXbrlCsv.Status == ProgressStatusEnum.Stop)
                    {
                        BusyContent = "Остановка проверки";
                        IsBusy = true;
                        ProgressXbrlCsvPercent = 0;
                        return;
                    }

                    if (progressXbrlCsv.Status == ProgressStatusEnum.Cancelled)
                    {
                        BusyContent = "";
                        IsBusy = false;
                        return;
                    }

                    // Skipped when no rows are counted yet, so the division below is never by
                    // zero.
                    if (progressXbrlCsv.TotalRowsChecked + progressXbrlCsv.TotalRowsRemain != 0)
                    {
                        IsBusy = false;

                        // The percent is computed in integer arithmetic before Math.Round. For
                        // example, 250 checked and 750 remaining gives 100*250/1000 = 25, and 1 of
                        // 3 gives 33.
                        var percent = (int)Math.Round((double)(100 * progressXbrlCsv.TotalRowsChecked /
                            (progressXbrlCsv.TotalRowsChecked + progressXbrlCsv.TotalRowsRemain)),
                            MidpointRounding.AwayFromZero);

                        if (percent != ProgressXbrlCsvPercent)
                        {
                            ProgressXbrlCsvPercent = percent;
                        }

                        // The info text is refreshed only when the error count is a multiple of
                        // 100 (0, 100, 200 and so on). Between those counts the previous text
                        // stays on screen.
                        if (progressXbrlCsv.ErrorsCount % 100 == 0)
                        {
                            ProgressXbrlCsvInfo = $"{percent}% проверено {progressXbrlCsv.TotalRowsChecked} из {progressXbrlCsv.TotalRowsChecked + progressXbrlCsv.TotalRowsRemain}, ошибок: {progressXbrlCsv.ErrorsCount}";
                        }
                    }
                }
                else if (ProgressXbrlCsvPercent != 0)
                {
                    ProgressXbrlCsvPercent = 0;
                }
            }
        }

        /// <summary>
        /// Only replacing the whole list raises a notification. Items added to the existing list do
        /// not refresh bindings or the Excel command's enabled state.
        /// </summary>
        public List<XbrlCsvLogItem> XbrlCsvLog
        {
            get => _xbrlCsvLog;
            set
            {
                _xbrlCsvLog = value;
                OnPropertyChanged(nameof(this.XbrlCsvLog));
            }
        }

        #endregion
    }
}
