/*
 * Runs a dialog that loads report values into the current package's XBRL instance from one of
 * three sources: a set of CSV files, an XBRL file or an XLSX workbook. The mode flags and
 * file-name properties feed the indexer's validation, and the OK command's availability depends on
 * HasErrors. OK runs LoadData, and the dialog closes only when LoadData sets dataLoaded. LoadData
 * saves the instance to a temp file, runs the chosen loader on a background task under a
 * CancellationTokenSource kept in CancellationToken, and reloads the saved copy when the loader
 * stops with its cancel exception. It then reports counts and elapsed time. Escape and the stop
 * command both go through StopOperation, which asks the user before cancelling that source.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia.Input;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using XbrlConverter.App.Helpers;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Model.Xlsx;
using XbrlConverter.Services;

namespace XbrlConverter.App.UIDialogs.AddReportDataDlg
{
    public class AddReportDataControlViewModel : XbrlConverterBaseViewModel
    {
        /// <summary>
        /// Holds a value only while LoadData runs: it is assigned by LoadData's using statement and
        /// reset to null in its finally block. StopOperation therefore reaches it with a
        /// null-conditional call.
        /// </summary>
        internal CancellationTokenSource CancellationToken { get; private set; }

        /// <summary>
        /// Owner of the load log, the focused tab and the package change flag, which LoadData
        /// updates.
        /// </summary>
        protected MainViewModel _mvm;
        private bool _isReportDataCSV;
        private bool _isReportDataXBRL;
        private bool _isReportDataXLSX;
        private String _csvElementsFileName;
        private String _csvUnitsFileName;
        private String _csvContextsFileName;
        private String _csvFootNotesFileName;
        private String _xbrlDataFileName;
        private String _xlsxDataFileName;
        private bool _isReLoadValue;
        private bool _isAutoCreatePeriods;
        private AsyncRelayCommand _selectElementsFileCommand;
        private AsyncRelayCommand _selectContextsFileCommand;
        private AsyncRelayCommand _selectUnitsFileCommand;
        private AsyncRelayCommand _selectFootNotesFileCommand;
        private AsyncRelayCommand _selectXbrlFileCommand;
        private AsyncRelayCommand _selectXlsxFileCommand;
        private RelayCommand _okCommand;
        private AsyncRelayCommand _cancelCommand;
        private AsyncRelayCommand<KeyEventArgs> _previewKeyDown_Window;
        private RelayCommand stopOperationCommand;

        private Action _rejectAction;
        private Action _successAction;

        /// <summary>
        /// Default busy text. LoadData and StopOperation append status suffixes to it, and the
        /// IsBusy setter puts it back.
        /// </summary>
        private string _busyContent = "Идет загрузка";
        private bool _isBusy;
        /// <summary>
        /// Gates StopOperation and StopOperationCommand. It is true only from the start of LoadData
        /// until the background work finishes or the user confirms a cancel.
        /// </summary>
        private bool isCancelEnabled = false;
        private bool isOperationStopEnabled = false;

        /// <summary>
        /// The getter always returns the fixed anchor, so a value assigned through the setter is
        /// never read back here.
        /// </summary>
        public override string HelpKey { get => "#_Toc8653351"; set => base.HelpKey = value; }

        // конструктор
        public AddReportDataControlViewModel(MainViewModel mvm)
        {
            // The starting state is XBRL mode with automatic period creation on. Neither the CSV
            // nor the XLSX flag is set.
            _mvm = mvm;

            IsReportDataXBRL = true;
            IsAutoCreatePeriods = true;
            IsOperationStopEnabled = true;
        }

        public bool IsCancelEnabled
        {
            get { return isCancelEnabled; }
            set
            {
                isCancelEnabled = value;
                OnPropertyChanged(nameof(IsCancelEnabled));
            }
        }

        public bool IsOperationStopEnabled
        {
            get { return isOperationStopEnabled; }
            set
            {
                isOperationStopEnabled = value;
                OnPropertyChanged(nameof(IsOperationStopEnabled));
            }
        }

        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                _busyContent = value;
                OnPropertyChanged(nameof(BusyContent));
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            // Clearing IsBusy resets BusyContent to the default text. This drops the suffixes
            // appended during a run, so " (отмена операции)" does not carry over into the next
            // load.
            set
            {
                _isBusy = value;
                if (!_isBusy)
                {
                    BusyContent = "Идет загрузка";
                }

                OnPropertyChanged(nameof(IsBusy));
            }
        }

        #region Bindings

        public bool IsReportDataXLSX
        {
            get { return _isReportDataXLSX; }
            // Only this flag's own field is written; the other two mode fields are left as they
            // are. A true value re-raises all three flags so that bound controls re-read them. The
            // visibility, Error and OK availability are refreshed for either value.
            set
            {
                _isReportDataXLSX = value;
                if (value == true)
                {
                    OnPropertyChanged("IsReportDataXLSX");
                    OnPropertyChanged("IsReportDataXBRL");
                    OnPropertyChanged("IsReportDataCSV");
                }
                OnPropertyChanged(nameof(IsAutoCreatePeriodsVisible));
                OnPropertyChanged(nameof(this.Error));
                OKCommand.NotifyCanExecuteChanged();
            }
        }

        public bool IsReportDataCSV
        {
            get { return _isReportDataCSV; }
            // Same pattern as IsReportDataXLSX: only the CSV field is written, and a true value
            // notifies all three mode flags.
            set
            {
                _isReportDataCSV = value;
                if (value == true)
                {
                    OnPropertyChanged(nameof(IsReportDataXBRL));
                    OnPropertyChanged(nameof(IsReportDataXLSX));
                    OnPropertyChanged(nameof(IsReportDataCSV));
                }
                OnPropertyChanged(nameof(IsAutoCreatePeriodsVisible));
                OnPropertyChanged(nameof(this.Error));
                OKCommand.NotifyCanExecuteChanged();
            }
        }

        public bool IsReportDataXBRL
        {
            get { return _isReportDataXBRL; }
            // Unlike the CSV and XLSX setters, this one does not refresh OKCommand's can-execute
            // state.
            set
            {
                _isReportDataXBRL = value;
                if (value == true)
                {
                    OnPropertyChanged(nameof(IsReportDataXLSX));
                    OnPropertyChanged(nameof(IsReportDataXBRL));
                    OnPropertyChanged(nameof(IsReportDataCSV));
                }
                OnPropertyChanged(nameof(IsAutoCreatePeriodsVisible));
                OnPropertyChanged(nameof(this.Error));
            }
        }
        /// <summary>
        /// Backs the CSV values file. This is the file that LoadData passes to OpenFiles in the
        /// third position.
        /// </summary>
        public string CsvValuesFileName
        {
            get { return _csvElementsFileName; }
            set
            {
                _csvElementsFileName = value;
                OnPropertyChanged(nameof(CsvValuesFileName));
                OnPropertyChanged(nameof(this.Error));
            }
        }

        /// <summary>
        /// Hidden in XLSX mode because the XLSX path in LoadData never reads IsAutoCreatePeriods.
        /// Only the CSV and XBRL loader receives it.
        /// </summary>
        public bool IsAutoCreatePeriodsVisible
        {
            get { return _isReportDataXLSX == false; }
        }

        /// <summary>
        /// None of the four CSV encoding properties is read anywhere in LoadData.
        /// </summary>
        public EncodingInfo CsvElementsEncoding { get; set; }

        public string CsvUnitsFileName
        {
            get { return _csvUnitsFileName; }
            set
            {
                _csvUnitsFileName = value;
                OnPropertyChanged(nameof(CsvUnitsFileName));
                OnPropertyChanged(nameof(this.Error));
            }
        }

        public EncodingInfo CsvUnitsEncoding { get; set; }

        public string CsvContextsFileName
        {
            get { return _csvContextsFileName; }
            set
            {
                _csvContextsFileName = value;
                OnPropertyChanged(nameof(CsvContextsFileName));
                OnPropertyChanged(nameof(this.Error));
            }
        }

        public EncodingInfo CsvContextsEncoding { get; set; }

        /// <summary>
        /// Optional. The indexer has no case for it, so an empty footnotes file name never produces
        /// an error.
        /// </summary>
        public string CsvFootNotesFileName
        {
            get { return _csvFootNotesFileName; }
            set
            {
                _csvFootNotesFileName = value;
                OnPropertyChanged(nameof(CsvFootNotesFileName));
                OnPropertyChanged(nameof(this.Error));
            }
        }

        public EncodingInfo CsvFootNotesEncoding { get; set; }

        public string XbrlDataFileName
        {
            get { return _xbrlDataFileName; }
            set
            {
                _xbrlDataFileName = value;
                OnPropertyChanged(nameof(XbrlDataFileName));
                OnPropertyChanged(nameof(this.Error));
                OKCommand.NotifyCanExecuteChanged();
            }
        }

        public string XlsxDataFileName
        {
            get { return _xlsxDataFileName; }
            set
            {
                _xlsxDataFileName = value;
                OnPropertyChanged(nameof(XlsxDataFileName));
                OnPropertyChanged(nameof(this.Error));
                OKCommand.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Nothing in this class invokes either action; they are only stored and announced.
        /// </summary>
        public Action RejectAction
        {
            get { return _rejectAction; }
            set { _rejectAction = value; OnPropertyChanged(nameof(this.RejectAction)); }
        }

        public Action SuccessAction
        {
            get { return _successAction; }
            set { _successAction = value; OnPropertyChanged(nameof(this.SuccessAction)); }
        }

        #endregion


        #region Commands

        /// <summary>
        /// Every command below is created lazily on first read and then cached in its field. The
        /// file and key handlers are passed through _uex.Invoke.
        /// </summary>
        public AsyncRelayCommand<KeyEventArgs> PreviewKeyDown_Window
        {
            get
            {
                return _previewKeyDown_Window ?? (_previewKeyDown_Window = new AsyncRelayCommand<KeyEventArgs>(
                    async e => await _uex.Invoke(PreviewKeyDown_WindowExecute, e)));
            }
        }

        public AsyncRelayCommand SelectElementsFileCommand
        {
            get
            {
                return _selectElementsFileCommand ?? (_selectElementsFileCommand = new AsyncRelayCommand(
                    async () => await _uex.Invoke(SelectElementsFileCommandExecute)));
            }
        }
        public AsyncRelayCommand SelectContextsFileCommand
        {
            get
            {
                return _selectContextsFileCommand ?? (_selectContextsFileCommand = new AsyncRelayCommand(
                    async () => await _uex.Invoke(SelectContextsFileCommandExecute)));
            }
        }
        public AsyncRelayCommand SelectUnitsFileCommand
        {
            get
            {
                return _selectUnitsFileCommand ?? (_selectUnitsFileCommand = new AsyncRelayCommand(
                    async () => await _uex.Invoke(SelectUnitsFileCommandExecute)));
            }
        }
        public AsyncRelayCommand SelectFootNotesFileCommand
        {
            get
            {
                return _selectFootNotesFileCommand ?? (_selectFootNotesFileCommand = new AsyncRelayCommand(
                    async () => await _uex.Invoke(SelectFootNotesFileCommandExecute)));
            }
        }
        public AsyncRelayCommand SelectXbrlFileCommand
        {
            get
            {
                return _selectXbrlFileCommand ?? (_selectXbrlFileCommand = new AsyncRelayCommand(
                    async () => await _uex.Invoke(SelectXbrlFileCommandExecute)));
            }
        }
        public AsyncRelayCommand SelectXlsxFileCommand
        {
            get
            {
                return _selectXlsxFileCommand ?? (_selectXlsxFileCommand = new AsyncRelayCommand(
                    async () => await _uex.Invoke(SelectXlsxFileCommandExecute)));
            }
        }

        public RelayCommand StopOperationCommand
        {
            get
            {
                // Enabled only while IsCancelEnabled is true, which matches the guard inside
                // StopOperation.
                return stopOperationCommand ?? (stopOperationCommand = new RelayCommand(StopOperationCommandExecute, () => IsCancelEnabled));
            }
        }

        public RelayCommand OKCommand
        {
            get
            {
                // Available while HasErrors is false. The handler starts OKPressed through
                // _uex.Invoke.
                return _okCommand ?? (_okCommand = new RelayCommand(
                    () =>
                    {
                        _uex.Invoke(OKPressed);
                    }, () => !HasErrors));
            }
        }

        public AsyncRelayCommand CancelCommand
        {
            get
            {
                // Closing is refused while a load is running, so the background task cannot lose
                // its dialog.
                return _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelPressed, () => !IsBusy));
            }
        }

        #endregion Commands


        #region Реализация команд

        private async Task CancelPressed()
        {
            // Closes the dialog with a false result and does not touch the instance.
            CloseDialog(false);
        }

        private async Task OKPressed()
        {
            // Reset before each attempt, because LoadData sets the flag to true only at the very
            // end of a successful run. After a failure or cancel, LoadData's catch absorbs the
            // exception and the dialog stays open.
            dataLoaded = false;
            await LoadData();
            if (dataLoaded)
            {
                CloseDialog(true);
            }
        }

        private async Task SelectElementsFileCommandExecute()
        {
            // A null result means the picker was dismissed, so the previously chosen file name is
            // kept. The same applies to the other picker handlers.
            string result = await SingletonDialogService.FileOpen("", "CSV файлы (*.csv)|.csv");
            if (result != null)
            {
                CsvValuesFileName = result;
            }
        }

        private async Task SelectContextsFileCommandExecute()
        {
            string result = await SingletonDialogService.FileOpen("", "CSV файлы (*.csv)|.csv");
            if (result != null)
            {
                CsvContextsFileName = result;
            }
        }

        private async Task SelectUnitsFileCommandExecute()
        {
            string result = await SingletonDialogService.FileOpen("", "CSV файлы (*.csv)|.csv");
            if (result != null)
            {
                CsvUnitsFileName = result;
            }
        }

        private async Task SelectFootNotesFileCommandExecute()
        {
            string result = await SingletonDialogService.FileOpen("", "CSV файлы (*.csv)|.csv");
            if (result != null)
            {
                CsvFootNotesFileName = result;
            }
        }

        private async Task SelectXbrlFileCommandExecute()
        {
            // Accepts files with either the .xbrl or the .xml extension.
            string result = await SingletonDialogService.FileOpen("", "Файл XBRL(*.xbrl,*.xml )|.xbrl;.xml");
            if (result != null)
            {
                XbrlDataFileName = result;
            }
        }

        private async Task SelectXlsxFileCommandExecute()
        {
            string result = await SingletonDialogService.FileOpen("", "XBRL файлы (*.xlsx)|.xlsx");
            if (result != null)
            {
                XlsxDataFileName = result;
            }
        }

        private string SavePackageToTemp()
        {
            // Writes the current instance to a new random name in the temp directory. This copy is
            // the only way LoadData can undo a partly applied load.
            string tempFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            _data.Package.XBRLInstance.ToFile(tempFileName);
            return tempFileName;
        }

        private void RestorePackageFromTemp(string tempFileName)
        {
            // Replaces the package's instance with one read back from the snapshot file. Code
            // holding the old instance object keeps the old one, which is why LoadData resends the
            // refresh messages after a restore.
            _data.Package.XBRLInstance = XbrlConverter.Instance.Instance.FromFile(tempFileName, false);
        }

        /// <summary>
        /// Загрузка файла
        /// </summary>
        private async Task LoadData()
        {


            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Set just before the snapshot is reloaded. The outer catch uses it to decide whether
            // views must be refreshed after a cancel.
            bool dataRestored = false;
            // These counters are written inside the background lambda and read after the await.
            // They stay 0 when the load fails or when no mode flag is set.
            int totalCount = 0;
            int loadedCount = 0;
            int rejectedCount = 0;
            int warningsCount = 0;
            // Clears the load log from any earlier run before this load adds new entries.
            _mvm.ClearLoadLogs();
            IsBusy = true;
            IsCancelEnabled = true;

            try
            {

                // The source is created per load and disposed when the using block ends. The
                // finally block then clears the property so that no later stop request targets a
                // disposed source.
                using (CancellationToken = new CancellationTokenSource())
                {

                    // Runs the synchronous loaders off the calling thread. Awaiting the returned
                    // task passes any exception from the lambda on to the outer catch.
                    await Task.Factory.StartNew(
                    () =>
                    {
                        try
                        {
                            if (IsReportDataCSV || IsReportDataXBRL)
                            {
                                BusyContent = "Загрузка данных";
                                //на случай прерывания загрузки
                                string tempFileName = SavePackageToTemp();
                                // One provider object carries the cancellation source into both
                                // the data source and the loader. It also collects the counts that
                                // are read after a successful load.
                                var converterInformationProvider = new XbrlDataLoaderConverterInformationProvider();
                                converterInformationProvider.CurrentAsyncOperationCancellationTokenSource = CancellationToken;

                                var dataLoader = new XbrlDataLoader();
                                var instance =  _data.Package.XBRLInstance;
                                IXbrlDataLoaderSource loaderSource = null;

                                try
                                {
                                    if (IsReportDataCSV)
                                    {
                                        var csvSource = new CsvDataLoaderSource(converterInformationProvider);
                                        // The file names are passed in this order: contexts,
                                        // units, values, footnotes. The footnotes name may be
                                        // empty, because validation does not require it.
                                        csvSource.OpenFiles(CsvContextsFileName, CsvUnitsFileName, CsvValuesFileName, CsvFootNotesFileName);
                                        loaderSource = csvSource;
                                    }
                                    else
                                    {
                                        var xbrlSource = new XbrlReaderDataLoaderSource(converterInformationProvider);
                                        xbrlSource.OpenFile(XbrlDataFileName);
                                        loaderSource = xbrlSource;
                                    }

                                    // IsReLoadValue and IsAutoCreatePeriods are passed straight
                                    // through. The final argument is always true here.
                                    dataLoader.LoadData(instance, converterInformationProvider, loaderSource, IsReLoadValue, IsAutoCreatePeriods, true);
                                }
                                catch (XbrlLoaderException)
                                {
                                    dataRestored = true;
                                    RestorePackageFromTemp(tempFileName);
                                    throw;
                                }
                                finally
                                {
                                    // The source is null when its constructor threw. The temp file
                                    // is deleted on every path, so each run leaves no snapshot
                                    // behind.
                                    if (loaderSource != null)
                                        loaderSource.Clear();
                                    File.Delete(tempFileName);
                                }

                                // Reached only when LoadData returned normally; a rethrown
                                // exception skips these reads.
                                totalCount = converterInformationProvider.TotalVals;
                                loadedCount = converterInformationProvider.LoadedVals;
                                rejectedCount = converterInformationProvider.RejectedVals;
                                warningsCount = converterInformationProvider.WarningsCount;
                            }
                            else if (IsReportDataXLSX)
                            {
                                BusyContent = "Загрузка данных из Excel файла";
                                //на случай прерывания загрузки
                                string tempFileName = SavePackageToTemp();
                                // The creator is built from the taxonomy and the instance that is
                                // current at this moment. Its third argument is null.
                                var informationProvider = new XlsxInformationProvider(_data.TaxonomyInfo.Taxonomy, new AspectTupleInstanceCreator(_data.TaxonomyInfo.Taxonomy, _data.Package.XBRLInstance), null);

                                // The builder takes the same replace-values flag and cancellation
                                // source as the CSV and XBRL path, but no period option.
                                XlsxParser xlsxParser = XlsxParser.XlsxParserBuilder
                                                         .Create(informationProvider)
                                                         .WithXslxFileName(XlsxDataFileName)
                                                         .WithReplaceValues(IsReLoadValue)
                                                         .WithCancellationToken(CancellationToken)
                                                         .Build();
                                try
                                {
                                    xlsxParser.Parse();
                                    totalCount = informationProvider.TotalVals;
                                    loadedCount = informationProvider.LoadedVals;
                                    rejectedCount = informationProvider.RejectedVals;
                                    warningsCount = informationProvider.WarningsCount;
                                }
                                catch (LoadOperationCancelledException)
                                {
                                    dataRestored = true;
                                    RestorePackageFromTemp(tempFileName);
                                    throw;
                                }
                                finally
                                {
                                    File.Delete(tempFileName);
                                }
                            }

                            // The package is marked changed only when at least one value was
                            // loaded. A run that rejects everything leaves the flag as it was.
                            if (loadedCount > 0)
                            {
                                _mvm.Package.IsChanged = true;
                            }

                            // Disabling cancel before the finishing steps means a late Escape
                            // cannot cancel a load that has already been applied.
                            IsCancelEnabled = false;
                            BusyContent += " (завершение операции)";
                            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new DataFileLoadedCallRefreshDataMessage());
                        }
                        catch (Exception ex)
                        {
                            // Logs the failure and rethrows it, so the outer catch still
                            // classifies it as a cancel or an error.
                            _log.Write("Ошибка при загрузке файла отчетности " + ex.Message, LogLevelEnum.Error, ex);
                            throw;
                        }
                    });

                    // These messages are sent only after a successful background run. On the
                    // cancel path they are repeated only when a snapshot was reloaded.
                    CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new TableFilterResetMessage());
                    CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new DataFileLoadedMessage());

                    IsBusy = false;

                    stopWatch.Stop();
                    TimeSpan ts = stopWatch.Elapsed;
                    string elapsedTime;
                    // Shows the largest non-zero unit and every smaller unit down to seconds. For
                    // example, 1 min 5 s gives "1 мин 5 сек" and 0.35 s gives "350 мсек".
                    if (ts.Days > 0)
                        elapsedTime = $"{ts.Days} дней {ts.Hours} час {ts.Minutes} мин {ts.Seconds} сек";
                    else if (ts.Hours > 0)
                        elapsedTime = $"{ts.Hours} час {ts.Minutes} мин {ts.Seconds} сек";
                    else if (ts.Minutes > 0)
                        elapsedTime = $"{ts.Minutes} мин {ts.Seconds} сек";
                    else if (ts.Seconds > 0)
                        elapsedTime = $"{ts.Seconds} сек";
                    else
                        elapsedTime = $"{ts.Milliseconds } мсек";
                    // Passes three Russian noun forms to TextUtils.GetNoun so the summary word
                    // agrees with totalCount.
                    string noun = TextUtils.GetNoun(totalCount, "значение", "значения", "значений");
                    if (warningsCount > 0)
                    {
                        // Assigning an empty string first makes the next assignment a real change
                        // of value, even when the load log tab was already focused.
                        _mvm.FocusedTab = "";
                        _mvm.FocusedTab = "LoadLogTool";
                        // Tells the log view whether the warnings came from the Excel path or from
                        // the CSV and XBRL path.
                        if (IsReportDataXLSX)
                        {
                            _mvm.LogLoadControlVM.IsExcel = true;
                        }
                        else
                        {
                            _mvm.LogLoadControlVM.IsExcel = false;
                        }
                        
                    }
                    // Only the warnings branch differs, adding a pointer to the load log window;
                    // the other two branches show the same text.
                    if (warningsCount > 0)
						await SingletonDialogService.ShowInformation($"Загрузка данных завершена за {elapsedTime}. Обработано {totalCount} {noun}. " +
							$" Загружено {loadedCount}, не загружено {rejectedCount}. При загрузке обнаружены ошибки. Подробности в окне \"Журнал загрузки\"");
					else if (rejectedCount > 0)
						await SingletonDialogService.ShowInformation($"Загрузка данных завершена за {elapsedTime}. Обработано {totalCount} {noun}. " +
							$" Загружено {loadedCount}, не загружено {rejectedCount}.");
					else await SingletonDialogService.ShowInformation($"Загрузка данных завершена за {elapsedTime}. Обработано {totalCount} {noun}. " +
						$" Загружено {loadedCount}, не загружено {rejectedCount}.");

                    // Reached only when nothing above threw. OKPressed relies on this flag to
                    // close the dialog.
                    dataLoaded = true;
                }
            }
            catch (Exception ex)
            {
                // Because this catch does not rethrow, OKPressed sees dataLoaded still false and
                // keeps the dialog open.
                IsBusy = false;
                _mvm.ClearLoadLogs();
                // Each of the three loader paths signals a user cancel with its own exception
                // type; the CSV and XBRL sources' reads, which run before the loader, with a bare
                // OperationCanceledException.
                if (ex is LoadOperationCancelledException || ex is XbrlLoaderUserCancelledException || ex is CsvReaderUserCancelledException || ex is OperationCanceledException)
                {
					string msg = "Загрузка данных отменена пользователем.";
                    await SingletonDialogService.ShowNotification(msg);
					_log.Write(msg, LogLevelEnum.Info);
                    // Refresh messages are resent only when the instance object was replaced by
                    // the reloaded snapshot.
                    if (dataRestored)
                    {
                        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new TableFilterResetMessage());
                        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new DataFileLoadedMessage());
                    }
                }
                else
                {
					string msg = "Ошибка при загрузке файла отчетности: " + ex.Message;
                    _log.Write(msg, LogLevelEnum.Error, ex);
                    await SingletonDialogService.ShowError(msg);
                }
                // Sent after both a cancel and an error, in addition to any refresh messages sent
                // above.
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new DataFileLoadedErrorMessage());
            }
            finally
            {
                // Runs on every exit path. It ensures that busy mode ends and that StopOperation
                // finds no token source once the load is over.
                stopWatch.Stop();
                IsBusy = false;
                CancellationToken = null;
            }
        }

        private async Task PreviewKeyDown_WindowExecute(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The key is marked handled only when the user confirmed the cancel. Otherwise
                // Escape continues through normal processing.
                e.Handled = await StopOperation();
            }
        }

        private async Task<bool> StopOperation()
        {
            // The conditions short-circuit, so the confirmation prompt appears only while a load
            // is running and still cancellable.
            bool userAnswer = IsBusy && IsCancelEnabled && await SingletonDialogService.AskUser("Вы уверены, что хотите прервать загрузку?");
            if (userAnswer)
            {
                // Cleared before cancelling so that a second Escape or stop click during shutdown
                // does not prompt again.
                IsCancelEnabled = false;
                BusyContent += " (отмена операции)";
                // Cancelling the source makes the running loader throw one of the cancel
                // exceptions that LoadData's outer catch recognises.
                CancellationToken?.Cancel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Declared async void because RelayCommand takes a plain Action. The confirmation result
        /// is discarded here.
        /// </summary>
        private async void StopOperationCommandExecute()
        {
            await StopOperation();
        }

        #endregion Реализация команд

        /// <summary>
        /// Passed as the replace-values option to whichever loader runs.
        /// </summary>
        public bool IsReLoadValue
        {
            get { return _isReLoadValue; }
            set
            {
                _isReLoadValue = value;
                OnPropertyChanged(nameof(IsReLoadValue));
            }
        }

        /// <summary>
        /// Read only on the CSV and XBRL path. It is hidden in XLSX mode through
        /// IsAutoCreatePeriodsVisible.
        /// </summary>
        public bool IsAutoCreatePeriods
        {
            get { return _isAutoCreatePeriods; }
            set
            {
                _isAutoCreatePeriods = value;
                OnPropertyChanged(nameof(IsAutoCreatePeriods));
            }
        }

        /// <summary>
        /// Written by OKPressed and LoadData only.
        /// </summary>
        bool dataLoaded = false;

        #region IDataErrorInfo members
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    // A change of mode re-raises every checked file-name property so that bound
                    // controls query their errors again. The mode flags themselves never report an
                    // error.
                    case nameof(IsReportDataCSV):
                    case nameof(IsReportDataXLSX):
                    case nameof(IsReportDataXBRL):
                        OnPropertyChanged(nameof(CsvValuesFileName));
                        OnPropertyChanged(nameof(CsvContextsFileName));
                        OnPropertyChanged(nameof(CsvUnitsFileName));
                        OnPropertyChanged(nameof(XlsxDataFileName));
                        OnPropertyChanged(nameof(XbrlDataFileName));
                        break;
                    case nameof(CsvValuesFileName):
                        // A file name counts as missing only when its mode is selected. For
                        // example, an empty XLSX name is not an error in CSV mode.
                        if (string.IsNullOrEmpty(CsvValuesFileName) && IsReportDataCSV)
                            return "Не выбран файл данных для элементов";
                        break;
                    case nameof(CsvContextsFileName):
                        if (string.IsNullOrEmpty(CsvContextsFileName) && IsReportDataCSV)
                            return "Не выбран файл данных для контекстов";
                        break;
                    case nameof(CsvUnitsFileName):
                        if (string.IsNullOrEmpty(CsvUnitsFileName) && IsReportDataCSV)
                            return "Не выбран файл данных для единиц изменения";
                        break;
                    case nameof(XlsxDataFileName):
                        if (string.IsNullOrEmpty(XlsxDataFileName) && IsReportDataXLSX)
                            return "Не выбран файл данных xlsx";
                        break;
                    case nameof(XbrlDataFileName):
                        if (string.IsNullOrEmpty(XbrlDataFileName) && IsReportDataXBRL)
                            return "Не выбран файл данных xbrl";
                        break;
                    default:
                        break;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// An empty column name falls to the default branch, so Error is always an empty string.
        /// Field messages come only from the per-name lookups above.
        /// </summary>
        public string Error => this[string.Empty];
        #endregion

    }
}
