/*
 * Implements the package-level commands of the main window view model and the key handling that
 * goes with them. Each public AsyncRelayCommand is built on its first read, cached in a backing
 * field, and runs its handler through _uex.Invoke. Whether a command is enabled depends on
 * IsValidationRunning, Package and Package.OpenMode. The handlers confirm with the user through
 * SingletonDialogService, hand the actual open, load, save and close work to _pkg, and set IsBusy
 * and BusyContent around the longer steps. A running operation is cancelled through
 * CurentAsyncOperationCancellationTokenSource, but only after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using HanumanInstitute.MvvmDialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using XbrlAssertionNet.Log;
using XbrlConverter.App.Messages;
using XbrlConverter.Model;
using XbrlConverter.Services;
using Avalonia.Input;
using Avalonia.Interactivity;
using Dock.Model.Controls;
using Avalonia.Threading;
using XbrlConverter.Model.Tree;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.UIDialogs.DecimalsUnitsDlg;
using System.Numerics;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.UIDialogs.ExportToExcelDlg;
using XbrlConverter.App.UIDialogs.ValidateDlg;
using XbrlConverter.App.UIDialogs.SettingsDlg;
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia;
using XbrlConverter.App.Views;
using XbrlConverter.Instance;
using Avalonia.Controls;

namespace XbrlConverter.App.ViewModels
{
    public sealed partial class MainViewModel : XbrlConverterBaseViewModel, HanumanInstitute.MvvmDialogs.ICloseable, IViewClosing, IRecipient<PackageLoadedMessage>, IRecipient<PackageModifiedMessage>,
        IRecipient<InstanceCreatedMessage>, IRecipient<InstanceSavedMessage>, IRecipient<InstanceLoadedMessage>,
        IRecipient<PackageSetNullMessage>, IRecipient<TaxonomyInfoLoadedMessage>,
        IRecipient<BusyStatusChangedMessage>, IRecipient<TreePeriodCreatedMessage>, IRecipient<TreePeriodDeletedMessage>,
         IRecipient<TreePeriodChangedMessage>, IRecipient<OpenDimensionMemberCreatedMessage>, IRecipient<OpenDimensionMemberDeletedMessage>,
        IRecipient<DataFileLoadedMessage>, IRecipient<TableFilterRejectedMessage>, IRecipient<TableFilterAppliedMessage>,
        IRecipient<TableReportSelectedMessage>, IRecipient<AxisZSelectedMessage>, IRecipient<PeriodParametersChangedMessage>,
        IRecipient<TableTupleDeletedMessage>, IRecipient<TableTupleCreatedMessage>, IRecipient<TableCellValueChangedMessage>,
        IRecipient<UserEnterModeChangedMessage>, IRecipient<TreeFilterAppliedMessage>, IRecipient<CustomFilterChangedMessage>,
         IRecipient<DefaultFilterChangedMessage>, IRecipient<TreePeriodVisibleChangedMessage>,
        IRecipient<TreeItemExpandChangedMessage>, IRecipient<OpenDimensionMemberChangedMessage>


    {
        #region Properties

        /// <summary>
        /// Built once on first access, so every binding gets the same instance. It is enabled only
        /// while no validation runs and IsAnyTaxonomyLoaded returns true.
        /// </summary>
        public AsyncRelayCommand CreatePackageCommand
        {
            get => _createPackageCommand
                 ?? (_createPackageCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(CreatePackageCommandExecute),
                     () => !IsValidationRunning && IsAnyTaxonomyLoaded()
                     ));
        }


        /// <summary>
        /// Enabled only for a package whose OpenMode is something other than none, so a package
        /// that has just been cleared cannot be edited.
        /// </summary>
        public AsyncRelayCommand EditPackageCommand
        {
            get => _editPackageCommand
                 ?? (_editPackageCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(EditPackageCommandExecute),
                     () => !IsValidationRunning && Package is not null && (Package.OpenMode is not OpenModeEnum.none)
                     ));
        }

        /// <summary>
        /// Runs UpdateTaxonomiesCommandExecute. Apart from validation it has no gate, so it works
        /// with no package loaded at all.
        /// </summary>
        public AsyncRelayCommand TaxonomyDataCommand
        {
            get => _taxonomyDataCommand
                 ?? (_taxonomyDataCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(UpdateTaxonomiesCommandExecute),
                     () => !IsValidationRunning
                     ));
        }

        /// <summary>
        /// Same gate as CreatePackageCommand: opening a package is refused until at least one
        /// taxonomy is loaded.
        /// </summary>
        public AsyncRelayCommand OpenPackageCommand
        {
            get => _openPackageCommand
                 ?? (_openPackageCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(OpenPackageCommandExecute),
                     () => !IsValidationRunning && IsAnyTaxonomyLoaded()));
        }

        /// <summary>
        /// Needs only a package, whatever its OpenMode, so a package in mode none can still be
        /// closed.
        /// </summary>
        public AsyncRelayCommand ClosePackageCommand
        {
            get => _closePackageCommand
                 ?? (_closePackageCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(ClosePackageCommandExecute),
                     () => !IsValidationRunning && Package is not null
                     ));
        }

        /// <summary>
        /// All four conditions must hold. An unchanged package, with IsChanged false, keeps Save
        /// disabled, and the button state updates only when NotifyCanExecuteChanged is raised.
        /// </summary>
        public AsyncRelayCommand SavePackageCommand
        {
            get => _savePackageCommand
                ?? (_savePackageCommand = new AsyncRelayCommand(
                    () => _uex.Invoke(SavePackageCommandExecute),
                    () =>
                    {
                        return Package is not null && !IsValidationRunning && Package.OpenMode is not OpenModeEnum.none && Package.IsChanged;
                    }
                    ));
        }

        /// <summary>
        /// The null-conditional chain yields a null int? when any link is null, and `null &gt; 0`
        /// is false. Both a missing filter and a filter with 0 dimensions therefore disable the
        /// command.
        /// </summary>
        public AsyncRelayCommand SetFilterFromFactDataCommand
        {
            get => _setFilterFromFactDataCommand
                ?? (_setFilterFromFactDataCommand = new AsyncRelayCommand(
                    () => _uex.Invoke(SetFilterFromFactDataCommandExecute),
                    () =>
                    {
                        return Package is not null && !IsValidationRunning && Package.OpenMode is not OpenModeEnum.none && _data?.TreeHypercube?.Hypercube?.Filter is not null && _data?.TreeHypercube?.Hypercube?.Filter.Dimensions.Count > 0;
                    }
                    ));
        }


        /// <summary>
        /// Same package and OpenMode gate as EditPackageCommand.
        /// </summary>
        public AsyncRelayCommand EditOpenDimensionsCommand
        {
            get => _editOpenDimensionsCommand
                ?? (_editOpenDimensionsCommand = new AsyncRelayCommand(
                    () => _uex.Invoke(EditOpenDimensionsCommandExecute),
                    () =>
                    {
                        return Package is not null && !IsValidationRunning && Package.OpenMode is not OpenModeEnum.none;
                    }
                    ));
        }

        /// <summary>
        /// Loading report data needs an open package whose OpenMode is not none.
        /// </summary>
        public AsyncRelayCommand LoadReportDataCommand
        {
            get => _loadReportDataCommand
                 ?? (_loadReportDataCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(LoadReportDataCommandExecute),
                     () => !IsValidationRunning && Package is not null && (Package.OpenMode is not OpenModeEnum.none)
                     ));
        }

        /// <summary>
        /// No CanExecute delegate is passed, so exiting is available even while validation runs.
        /// </summary>
        public AsyncRelayCommand ExitCommand
        {
            get => _exitCommand
                 ?? (_exitCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(ExitCommandExecute)
                     ));
        }
        /// <summary>
        /// Requires an open package whose OpenMode is not none, the same as the other editing
        /// commands.
        /// </summary>
        public AsyncRelayCommand SetDecimalsForReportCommand
        {
            get => _setDecimalsForReportCommand
                 ?? (_setDecimalsForReportCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(SetDecimalsForReportCommandExecute),
                     () => !IsValidationRunning && Package is not null && (Package.OpenMode is not OpenModeEnum.none)
                     ));
        }

        /// <summary>
        /// Export needs a package but, unlike the editing commands, accepts any OpenMode.
        /// </summary>
        public AsyncRelayCommand TreeTaxonomyExportToExcelCommand
        {
            get => _treeTaxonomyExportToExcelCommand
                 ?? (_treeTaxonomyExportToExcelCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(TreeTaxonomyExportToExcelCommandExecute),
                     () => !IsValidationRunning && Package is not null
                     ));
        }
        /// <summary>
        /// Export to Excel current role for TreeView
        /// </summary>
        private async Task TreeTaxonomyExportToExcelCommandExecute()
        {
            // The view model is prepared before the window is shown, so the current table and role
            // are already selected when the dialog opens.
            var vm = SingletonDialogService.CreateDialogWindow<ExportToExcelControlViewModel>();
            vm.SelectCurrentTable();
            vm.SelectCurrentRole();
            var r = await SingletonDialogService.ShowDialogWindow<ExportToExcelControlViewModel>(this);
        }

        private async Task SetDecimalsForReportCommandExecute()
        {
            var vm = SingletonDialogService.CreateDialogWindow<DecimalsUnitsControlViewModel>();
            // AllRolesMode is set before SetParameters so that SetParameters runs with the
            // all-roles flag already in place. The same vm instance is then passed to
            // ShowDialogWindow.
            vm.AllRolesMode = true;
            vm.SetParameters();
            var r = await SingletonDialogService.ShowDialogWindow<DecimalsUnitsControlViewModel>(this, vm);
        }

        /// <summary>
        /// Settings stay reachable with no package open; only a running validation disables them.
        /// </summary>
        public AsyncRelayCommand SetSettingsCommand
        {
            get => _setSettingsCommand
                 ?? (_setSettingsCommand = new AsyncRelayCommand(
                     () => _uex.Invoke(SetSettingsCommandExecute),
                     () => !IsValidationRunning
                     ));
        }


        public bool IsSearchPanelActive
        {
            // The setter raises PropertyChanged on every assignment, even when the value does not
            // change.
            get => _isSearchPanelActive; set
            {
                _isSearchPanelActive = value;
                OnPropertyChanged(nameof(IsSearchPanelActive));
                // Search panels will open when Ctrl + F
            }
        }



        /// <summary>
        /// Filled in by Loaded_WindowExecute once the window raises its Loaded event.
        /// </summary>
        public MainView MainWindow { get => _mainWindow; set => _mainWindow = value; }

        /// <summary>
        /// Created lazily on first read. If null is assigned, the next read creates a fresh empty
        /// list, so the getter never returns null.
        /// </summary>
        public List<LogLoadCsvRecord> LogLoadCsv
        {
            get
            {
                if (_lstLogLoadCsv is null)
                {
                    _lstLogLoadCsv = new List<LogLoadCsvRecord>();
                }
                return _lstLogLoadCsv;
            }
            set => _lstLogLoadCsv = value;
        }

        /// <summary>
        /// Same lazy rule as LogLoadCsv: reads always return a list, which is empty after a null
        /// assignment.
        /// </summary>
        public List<LogLoadXlsxRecord> LogLoadXlsx
        {
            get
            {
                if (_lstLogLoadXlsx is null)
                {
                    _lstLogLoadXlsx = new List<LogLoadXlsxRecord>();
                }
                return _lstLogLoadXlsx;
            }
            set => _lstLogLoadXlsx = value;
        }

        
        #endregion
        #region Window Loaded
        /// <summary>
        /// Keeps the view only when the event source is a MainView; any other source is ignored.
        /// The method has no await, so it completes synchronously.
        /// </summary>
        private async Task Loaded_WindowExecute(RoutedEventArgs e)
        {
            if (e.Source is MainView v)
            {
                MainWindow = v;
            }
        }
        #endregion
        #region HotKeys


        /// <summary>
        /// A plain RelayCommand. It is enabled while a stoppable operation runs and has not yet
        /// been cancelled, so stop cannot be offered twice for one operation.
        /// </summary>
        public RelayCommand StopOperationCommand => stopOperationCommand
                ?? (stopOperationCommand = new RelayCommand(
                    StopOperationCommandExecute,
                    () => IsOperationStopEnabled && !IsCurrentOperationCancelled));

        /// <summary>
        /// Declared async void to fit RelayCommand's Action delegate. The command returns before
        /// the confirmation dialog has been answered.
        /// </summary>
        private async void StopOperationCommandExecute()
        {
            await StopCurrentAsyncOperation();
        }




        private async Task StopCurrentAsyncOperation()
        {
            // True only when a token source exists and has not been cancelled yet. In every other
            // case the prompt is skipped and nothing is cancelled.
            bool answer = !(CurentAsyncOperationCancellationTokenSource is null || CurentAsyncOperationCancellationTokenSource.IsCancellationRequested);
            if (answer)
            {
                answer = await SingletonDialogService.AskUser(CurrentAsyncOperationAbortConfirmationMessage);
            }
            // Checked again after the dialog because the operation may have finished while the
            // user was answering. For example, if IsBusy has already dropped to false, a Yes
            // answer does nothing.
            if (answer && CurentAsyncOperationCancellationTokenSource is not null && IsBusy)
            {
                BusyContent = BusyContent + " (отмена операции)";
                // The flag is raised before Cancel so that StopOperationCommand's CanExecute turns
                // false for the rest of this operation.
                IsCurrentOperationCancelled = true;
                CurentAsyncOperationCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Window-wide shortcuts are handled first. The same key event is then also passed to the
        /// table or tree handler for the current UserEditMode, so Escape both asks to cancel and
        /// reaches those handlers.
        /// </summary>
        private async Task PreviewKeyDown_WindowExecute(KeyEventArgs e)
        {
            switch (e.Key)
            {
                //Show Search panels
                case Key.F when e.KeyModifiers == KeyModifiers.Control:
                    {
                        // Ctrl+F opens the search panels.
                        FindOpenExecute();
                        break;
                    }
                //Cancel Operation
                case Key.Escape:
                    {
                        await StopCurrentAsyncOperation();
                        break;
                    }
            }
            // Modes other than Table and Tree receive no further key handling.
            switch (UserEditMode)
            {
                case UserEditModeEnum.Table:
                    {
                        await TableKeyDown(e);
                        break;
                    }
                case UserEditModeEnum.Tree:
                    {
                        await TreeKeyDown(e);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        #endregion

        #region OpenPackageCommand
        /// <summary>
        /// Picks a start folder, asks for the open mode, and lets the user close or save any
        /// current package. It then loads either a package file or an XBRL file, depending on
        /// _data.OpenMode.
        /// </summary>
        private async Task OpenPackageCommandExecute()
        {
            Exception openException = null;
            ClearLoadLogs();

            // Get Folder name
            string Folder = string.Empty;
            // The start folder is the directory of the last opened file, for example C:\Data for
            // C:\Data\a.pkgx. If there are no settings, no stored path, or the folder no longer
            // exists, it falls back to My Documents.
            if (_pkg.Settings is not null)
            {
                if (!string.IsNullOrEmpty(_pkg.Settings.LastFolderPacketPath))
                {
                    Folder = Path.GetDirectoryName(_pkg.Settings.LastFolderPacketPath);
                }

                if (string.IsNullOrWhiteSpace(Folder) || !Directory.Exists(Folder))
                {
                    Folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }
            }
            else
            {
                Folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            //User mode
            var dr = await SingletonDialogService.ShowDialogWindow<UIDialogs.OpenModeChoiceDlg.OpenModeChoiceDlgControlViewModel>(this);
            // Only an explicit true continues; a false or null result from the mode dialog ends
            // the method without changing anything.
            if (dr is true)
            {
                // Replacing an open package needs one confirmation, and declining it leaves the
                // current package untouched.
                if (Package is not null)
                {
                    bool answer = await SingletonDialogService.AskUser("При открытии пакета из файла,текущий открытый пакет " + Package.Name + " будет закрыт. Продолжить?");
                    if (!answer)
                    {
                        return;
                    }
                    // The save prompt is offered only to changed packages in package mode.
                    // Packages opened in other modes are closed without asking about saving.
                    if (Package.OpenMode == OpenModeEnum.package && Package.IsChanged)
                    {
                        //Ask user about saving current package
                        MessageBoxResult r = await SingletonDialogService.AskUserYesNoCancel("Пакет " + Package.Name + " не сохранен, сохранить? ");
                        // Cancel aborts the whole open, and the current package stays loaded.
                        if (r is MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        if (r is MessageBoxResult.Yes)
                        {
                            // Save current package
                            _pkg.SavePackage(true);
                        }
                    }
                    //Close current package
                    _pkg.ClosePackage(false);
                }
                // Load package
                if (_data.OpenMode is OpenModeEnum.package)
                {
                    //OpenPackage
                    try
                    {
                        // The filter string pairs a display label with a semicolon-separated list
                        // of extensions after the bar.
                        string filename = await SingletonDialogService.FileOpen(Folder, "Пакет Конвертера(*.pkgx,*.pkg)|.pkgx;.pkg", false);
                        if (!string.IsNullOrEmpty(filename))
                        {

                            // Setting the tab to empty first makes the next assignment a real
                            // change, so the table tab regains focus even when it was already
                            // focused.
                            FocusedTab = "";
                            FocusedTab = "TableDocument";
                            // Открытие и воссоздание пакета          
                            await _pkg.LoadPackage(filename);
                            // The full file path is stored; the next open derives the folder from
                            // it with GetDirectoryName.
                            _pkg.Settings.LastFolderPacketPath = filename;
                        }


                    }
                    catch (TaxonomyVersionIsNotLoadedException toe)
                    {
                        // Only a missing taxonomy version is caught here; any other exception
                        // leaves this method.
                        openException = toe;
                    }
                    // The error is shown after the try block has finished, not from inside the
                    // catch.
                    if(openException is TaxonomyVersionIsNotLoadedException)
                    {
                        await SingletonDialogService.ShowError(openException.Message);
                    }
                }
                else
                {
                    try
                    {
                        // XBRL files are loaded with LoadXbrl, which also receives this view
                        // model.
                        string filename = await SingletonDialogService.FileOpen(Folder, "Файл XBRL(*.xbrl,*.xml )|.xbrl;.xml", false);
                        if (!string.IsNullOrEmpty(filename))
                        {
                            FocusedTab = "";
                            FocusedTab = "TableDocument";
                            // Открытие и воссоздание пакета
                            await _pkg.LoadXbrl(filename, this);

                            _pkg.Settings.LastFolderPacketPath = filename;
                        }
                    }
                    catch (TaxonomyVersionIsNotLoadedException toe)
                    {
                        openException = toe;
                    }
                    if (openException is TaxonomyVersionIsNotLoadedException)
                    {
                        await SingletonDialogService.ShowError(openException.Message);
                    }

                }
            }
        }

        /// <summary>
        /// Runs the close on a task started by Task.Factory.StartNew and shows a busy message while
        /// it runs.
        /// </summary>
        private async Task ClosePackageAsync(bool shouldSave)
        {
            IsBusy = true;
            BusyContent = "Идет закрытие пакета";
            await Task.Factory.StartNew(() => _pkg.ClosePackage(shouldSave));
            IsBusy = false;
        }
        /// <summary>
        /// Saves the package on a task started by Task.Factory.StartNew, with IsBusy raised for the
        /// duration of the save.
        /// </summary>
        private async Task SavePackageAsync()
        {
            IsBusy = true;
            BusyContent = "Идет сохранение пакета";
            await Task.Factory.StartNew(() => _pkg.SavePackage(true));
            IsBusy = false;
        }
        #endregion

        #region ClosePackage
        /// <summary>
        /// Returns false only when the user cancels the save prompt. CreatePackageCommandExecute
        /// uses that result to decide whether a new package is created.
        /// </summary>
        private async Task<bool> ClosePackageCommandExecute_(bool messAboutClosePackage)
        {
            bool shouldSave = false;

            if (Package is not null)
            {
                MessageBoxResult resultYesNo;
                // When messAboutClosePackage is false, the close question is skipped and treated
                // as Yes, because the caller has already asked the user.
                if (messAboutClosePackage)
                {
                    resultYesNo = await SingletonDialogService.AskUserYesNoCancel("Закрыть пакет \"" + Package.Name + "\" ? ");
                }
                else
                {
                    resultYesNo = MessageBoxResult.Yes;
                }

                if (resultYesNo is MessageBoxResult.Yes)
                {
                    // Starting from Yes means that unchanged packages, or packages not in package
                    // mode, skip the save question and are closed with shouldSave left false.
                    MessageBoxResult result = MessageBoxResult.Yes;
                    if (Package.OpenMode == OpenModeEnum.package && Package.IsChanged)
                    {
                        result = await SingletonDialogService.AskUserYesNoCancel("Сохранить пакет \"" + Package.Name + "\" перед закрытием?");

                        if (result is MessageBoxResult.Yes)
                        {
                            // Save
                            shouldSave = true;
                        }
                    }

                    if (result is not MessageBoxResult.Cancel)
                    {
                        try
                        {
                            // A failure is logged and reported as a save error. The method still
                            // returns true afterwards.
                            _pkg.ClosePackage(shouldSave);
                        }
                        catch (Exception er)
                        {
                            IsBusy = false;

                            await SingletonDialogService.ShowError("Ошибка сохранения пакета \"" + (Package != null ? Package.Name : "") + "\" (Подробности в лог-файле)");
                            _logger.Error("Ошибка сохранения пакета : ", er);
                        }
                    }
                    else
                    { return false; }
                }
            }
            return true;
        }

        private async Task ClosePackageCommandExecute()
        {
            ClosePackageCommandExecute_(true);
        }
        #endregion

        #region CreatePackage
        /// <summary>
        /// The same package edit dialog serves both creating and editing a package.
        /// </summary>
        private async Task AddPackageExecute()
        {
            await SingletonDialogService.ShowDialogWindow<PackageEditControlViewModel>(this);
        }
        /// <summary>
        /// If a package is open, one Yes/No/Cancel prompt covers the replacement. The close then
        /// runs without a second close prompt, and the dialog opens only if the close was not
        /// cancelled.
        /// </summary>
        private async Task CreatePackageCommandExecute()
        {
            try
            {
                ClearLoadLogs();

                if (Package is not null)
                {
                    MessageBoxResult result = await SingletonDialogService.AskUserYesNoCancel("При создании нового пакета, текущий открытый пакет \"" + Package.Name + "\" будет закрыт. Создать?");
                    if (result is MessageBoxResult.Yes)
                    {
                        if (await ClosePackageCommandExecute_(false))
                        {
                            // Создание нового пакета

                            FocusedTab = "";
                            FocusedTab = "TableDocument";
                            AddPackageExecute();
                        }
                    }
                }
                else
                {
                    FocusedTab = "";
                    FocusedTab = "TableDocument";
                    // Создание нового пакета
                    AddPackageExecute();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region EditPackage
        /// <summary>
        /// Editing reuses the creation dialog; with no package loaded, nothing happens.
        /// </summary>
        private async Task EditPackageCommandExecute()
        {
            if (Package != null)
            {
                AddPackageExecute();

            }

        }
        #endregion
        #region SetFilterFromFactData
        /// <summary>
        /// True while the filter is being set from data. Both the catch and the finally clear it.
        /// </summary>
        private bool IsSetFilterForFactData { get; set; }
        private async Task SetFilterFromFactDataCommandExecute()
        {
            // Repeats the CanExecute condition in case the filter changed between the enable check
            // and the run.
            if (_data?.TreeHypercube?.Hypercube?.Filter is null || _data?.TreeHypercube?.Hypercube?.Filter.Dimensions.Count == 0) { return; }
            try
            {
                if (await SingletonDialogService.AskUser("Запустить установку фильтра по фактическим данным?"))
                {
                    IsSetFilterForFactData = true;
                    IsBusy = true;
                    BusyContent = "Идет установка фильтра";
                    // StartNew with an async lambda returns a Task<Task>. Unwrap makes the await
                    // wait for the inner work, including the notification, and lets an exception
                    // rethrown inside reach the outer catch.
                    await Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            _data.TreeHypercube.Hypercube.Filter.SetFilterByData();
                        }
                        catch (NoFactsForSetFilterByData)
                        {
                            // Finding no facts is treated as a normal outcome: the user sees a
                            // notification rather than an error.
                            await SingletonDialogService.ShowNotification("Факты для гиперкуба не найдены.");
                        }
                        catch (Exception er)
                        {
                            _logger.Error("Ошибка установки фильтра : ", er);
                            // Rethrowing after logging sends the failure to the outer catch, which
                            // shows the error dialog and logs it a second time.
                            throw;
                        }
                    }).Unwrap();
                }


            }
            catch (Exception er)
            {
                IsBusy = false;
                IsSetFilterForFactData = false;
                await SingletonDialogService.ShowError("Ошибка установки фильтра  (Подробности в лог-файле)");

                _logger.Error("Ошибка установки фильтра : ", er);
            }
            finally
            {

                // Reset here as well, so the busy indicator and the flag clear on success, on the
                // no-facts path and after errors.
                IsBusy = false;
                IsSetFilterForFactData = false;
            }
        }
        #endregion
        #region EditOpenDimensions
        private async Task EditOpenDimensionsCommandExecute()
        {
            await SingletonDialogService.ShowDialogWindow<UIDialogs.OpenDimensionsDlg.OpenDimensionsControlViewModel>(this);
            // The dialog marks the package changed on a pool thread; Save is enabled from here.
            NotifyCanExecuteChanged();
        }
        #endregion

        #region SavePackageCommand
        /// <summary>
        /// The save runs on a task started by Task.Factory.StartNew. On failure, IsBusy is cleared,
        /// the user is told to look in the log file, and the exception is logged.
        /// </summary>
        private async Task SavePackageCommandExecute()
        {
            try
            {
                IsBusy = true;
                BusyContent = "Идет сохранение пакета";
                await Task.Factory.StartNew(() => _pkg.SavePackage(true));
                IsBusy = false;
            }
            catch (Exception er)
            {
                IsBusy = false;
                await SingletonDialogService.ShowError("Ошибка сохранения пакета \"" + (Package != null ? Package.Name : "") + "\" (Подробности в лог-файле)");

                _logger.Error("Ошибка сохранения пакета : ", er);
            }
        }
        #endregion

        #region LoadReportDataCommand
        /// <summary>
        /// The report data dialog does all of the loading; this method only opens it.
        /// </summary>
        private async Task LoadReportDataCommandExecute()
        {
            await SingletonDialogService.ShowDialogWindow<UIDialogs.AddReportDataDlg.AddReportDataControlViewModel>(this);
        }

        #endregion

        #region Collapse All Nodes
        /// <summary>
        /// TreeColumns is assigned through _dispatcher.Invoke, so the header update runs on the
        /// dispatcher thread. The method then disposes each role item, reloads the selected cube's
        /// children and replaces TreeItems with a new collection built from them.
        /// </summary>
        public void CollapseAllNodes()
        {
            _dispatcher.Invoke(() => { TreeColumns = _data.DefinitionTree.GetXHeaders(); });


            // With no cube selected, only the column headers are refreshed.
            if (SelectedTreeCube is not null)
            {
                foreach (var r in TreeRoles)
                {
                    r.Dispose();
                }
                SelectedTreeCube.ReloadChildren();
                TreeItems = new ObservableCollection<TreeItem>(SelectedTreeCube.Children);
            }
        }
        #endregion

        #region UpdateTaxonomies
        // Обновление таксономий
        private async Task UpdateTaxonomiesCommandExecute()
        {
            // Command availability is re-evaluated after the dialog closes, because the loaded
            // taxonomies may have changed and several CanExecute checks depend on
            // IsAnyTaxonomyLoaded.
            await SingletonDialogService.ShowDialogWindow<UIDialogs.TaxonomyUpdateDlg.TaxonomyUpdateControlViewModel>(this);
            NotifyCanExecuteChanged("");
        }
        #endregion


        // Отображается имя конвертирумого файла(работает только при процедуре конвертации)
        private void OperationStartHandler(string message)
        {
            // The busy text is overwritten with whatever message the operation reports when it
            // starts.
            BusyContent = message;
        }

        // сохранить во временный файл
        private string SavePackageToTemp()
        {
            // Builds a path with a random name inside the system temp folder; GetRandomFileName
            // itself creates no file. ToFile writes the XBRL instance there, and the path is
            // returned to the caller.
            var tmpFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            _data.Package.XBRLInstance.ToFile(tmpFileName);
            return tmpFileName;
        }

        /// <summary>
        /// Holds the assertion evaluation results as a list.
        /// </summary>
        private IList<AssertionEvaluationResult> AssertionsLog { get; set; }
    }
}
