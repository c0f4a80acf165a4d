/*
 * Main window view model that wires up the child panel view models, keeps the window's size and
 * state in configuration, and offers lazily built commands that all run their handlers through
 * _uex.Invoke. The constructor hands the shared filter service to both filter panels and the doc
 * service to the doc panel, so those panels work on the same service objects. Long work is framed
 * by AsyncOperationInit and AsyncOperationFinish, which must be called in that order. Only one
 * such operation can run at a time, tracked by a CancellationTokenSource that also controls when
 * IsBusy may be cleared. Many messages are received through IRecipient, one Receive per message
 * type.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Dock.Model.Core;
using HanumanInstitute.MvvmDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using XbrlConverter.App.Grid;
using XbrlConverter.App.Messages;
using XbrlConverter.App.Views;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.XbrlCsv;

namespace XbrlConverter.App.ViewModels
{
  public sealed partial class MainViewModel : XbrlConverterBaseViewModel, HanumanInstitute.MvvmDialogs.ICloseable, IViewClosing, IRecipient<PackageLoadedMessage>, IRecipient<PackageModifiedMessage>,
    IRecipient<InstanceCreatedMessage>, IRecipient<InstanceSavedMessage>, IRecipient<InstanceLoadedMessage>, IRecipient<PackageSetNullMessage>, IRecipient<TaxonomyInfoLoadedMessage>,
    IRecipient<BusyStatusChangedMessage>, IRecipient<TreePeriodCreatedMessage>, IRecipient<TreePeriodDeletedMessage>, IRecipient<TreePeriodChangedMessage>,
    IRecipient<OpenDimensionMemberCreatedMessage>, IRecipient<OpenDimensionMemberDeletedMessage>, IRecipient<DataFileLoadedMessage>, IRecipient<DataFileLoadedCallRefreshDataMessage>,
    IRecipient<TableFilterRejectedMessage>, IRecipient<TableFilterAppliedMessage>, IRecipient<TableReportSelectedMessage>, IRecipient<AxisZSelectedMessage>,
     //Изменения в TableCalc
    IRecipient<PeriodParametersChangedMessage>,
    IRecipient<TableTupleDeletedMessage>, IRecipient<TableTupleCreatedMessage>, IRecipient<TableCellValueChangedMessage>, IRecipient<UserEnterModeChangedMessage>,
   //изменения в TreeFilterControlVM
    IRecipient<TreeFilterAppliedMessage>, IRecipient<CustomFilterChangedMessage>, IRecipient<DefaultFilterChangedMessage>, IRecipient<TreePeriodVisibleChangedMessage>,
    IRecipient<TreeItemExpandChangedMessage>,
    IRecipient<OpenDimensionMemberChangedMessage>
  {
    /// <summary>
    /// Field initializers such as _filter and _doc have already run when this body starts, so the
    /// filter and doc panels get the resolved services rather than null fields.
    /// </summary>
    public MainViewModel()
    {
      AssertionLogControlVM = new XbrlConverter.App.UIDialogs.AssertionLogControlViewModel(this);
      PeriodCompareLogControlVM = new XbrlConverter.App.UIDialogs.PeriodCompareLogControlViewModel();
      LogLoadControlVM = new XbrlConverter.App.UIDialogs.LoadLogControlViewModel(this);
      TableFilterControlVM = new XbrlConverter.App.UIDialogs.TableFilterControlViewModel(this, _filter);
      TreeFilterControlVM = new XbrlConverter.App.UIDialogs.TreeFilterControlViewModel(this, _filter);
      TableSearchControlVM = new XbrlConverter.App.UIDialogs.TableSearchControlViewModel(this);
      PackageFilesControlVM = new XbrlConverter.App.UIDialogs.PackageFilesControlViewModel(this);
      PackagePeriodsControlVM = new XbrlConverter.App.UIDialogs.PackagePeriodsContolViewModel(this);
      DocControlVM = new XbrlConverter.App.UIDialogs.DocControlViewModel(this, _doc);
      TreeSearchControlVM = new XbrlConverter.App.UIDialogs.TreeSearchControlViewModel();
      // These assignments go through the overridden setters, so the values read from
      // configuration, or the defaults of 1024 by 600 and Maximized on first run, are written
      // straight back to configuration.
      WindowWidth = _config.GetConfigurationValue<int>("WindowWidth", 1024);
      WindowHeight = _config.GetConfigurationValue<int>("WindowHeight", 600);
      WindowState = _config.GetConfigurationValue<WindowState>("WindowState", WindowState.Maximized);
    }

    private AsyncRelayCommand<RoutedEventArgs> _loaded_Window;
    public AsyncRelayCommand<RoutedEventArgs> Loaded_Window
    {
      get
      {
        // Built on first read and cached, so the view binds to one command instance; the routed
        // event args are passed through to Loaded_WindowExecute.
        return _loaded_Window ?? (_loaded_Window = new AsyncRelayCommand<RoutedEventArgs>(e => _uex.Invoke(Loaded_WindowExecute, e)));
      }
    }

    private AsyncRelayCommand _helpCommand;
    public AsyncRelayCommand HelpCommand
    {
      get
      {
        return _helpCommand ?? (_helpCommand = new AsyncRelayCommand(() => _uex.Invoke(HelpCommandExecute)));
      }
    }
    private async Task HelpCommandExecute()
    {
      // A foreground thread (IsBackground false) runs the help call so it does not block the
      // command, and it keeps the process alive until ShowHelp returns.
      Thread t = new Thread(ThreadStartingPoint)
      {
        IsBackground = false
      };

      t.Start();
    }

    private void ThreadStartingPoint()
    {
      _help.ShowHelp(HelpKey);
    }

    private AsyncRelayCommand _findOpen;
    public AsyncRelayCommand FindOpen
    {
      get
      {
        // The second lambda is the CanExecute check, so the command is disabled while no package
        // is loaded; FindOpenExecute checks the package again in case it runs anyway.
        return _findOpen ?? (_findOpen = new AsyncRelayCommand(() => _uex.Invoke(FindOpenExecute), () => Package != null));
      }
    }
    private async Task FindOpenExecute()
    {
      if (Package != null)
      {
        IsSearchPanelActive = true;
        // Setting an empty string first means FocusedTab always changes value, even when the
        // search tab was already focused, so anything reacting to the change sees it.
        FocusedTab = "";
        FocusedTab = "SearchTool";
      }
    }

    private MainView _mainWindow;

    private RelayCommand stopOperationCommand;

    /// <summary>
    /// Computed on each read from Package, so it raises no change notification of its own.
    /// </summary>
    public bool IsSearchEnabled
    {
      get
      {
        return this.Package != null;
      }
    }

    private bool _isSearchPanelActive;
    private List<Unit> _allUnits;

    /// <summary>
    /// Getters return fixed values, so the close, minimize and maximize buttons are always shown
    /// and help is always hidden; the setters only forward to the base class and do not change what
    /// these getters return.
    /// </summary>
    public override bool ShowCloseWindowButton { get => true; set => base.ShowCloseWindowButton = value; }
    public override bool ShowMinimizeWindowButton { get => true; set => base.ShowMinimizeWindowButton = value; }
    public override bool ShowMaximizeRestoreWindowButtons { get => true; set => base.ShowMaximizeRestoreWindowButtons = value; }
    public override bool ShowHelpWindowButton { get => false; set => base.ShowHelpWindowButton = value; }
    public override int WindowWidth
    {
      get
      {
        return base.WindowWidth;
      }
      set
      {
        // Every resize is written to configuration right away, which is how the constructor can
        // restore the last size on the next start.
        base.WindowWidth = value;
        _config.SetConfigurationValue("WindowWidth", WindowWidth);
      }
    }
    public override int WindowHeight { 
      get 
      {
        return base.WindowHeight;
      }
      set
      {
        base.WindowHeight = value;
        _config.SetConfigurationValue("WindowHeight", WindowHeight);
      }
    }
    public override WindowState WindowState
    {
      get
      {
        return base.WindowState;
      }
      set
      {
        base.WindowState = value;
        // Don't save if minimized.
        if (WindowState != WindowState.Minimized)
        {
          // Store the actual state, which might be maximized.
          _config.SetConfigurationValue("WindowState", WindowState);
        }
      }
    }

    /// <summary>
    /// Starts as true.
    /// </summary>
    private bool cancelClose = true;

    public string WindowTitle
    {
      get
      {
        // Rebuilt on every read from ProgramVersion and the current package, so the title changes
        // only when something raises a notification for WindowTitle.
        string title = "Конвертер XBRL (" + ProgramVersion + ")";
        if (Package != null)
        {
          string taxVersion = null;
          try
          {
            // The version from the taxonomy's META-INF is preferred; on any exception it is logged
            // and left null, so the title falls back to Package.Version below.
            taxVersion = ItemListTaxomInfo.GetTaxonomyMetaInfVersion(_path, Package.Version);
          }
          catch (Exception ex)
          {
            _log.Write("Ошибка получения версии таксономии из META-INF", XbrlConverter.Services.LogLevelEnum.Error, ex);
          }
          if (taxVersion != null)
          {
            // For example, with program version 2.10, a package named A and META-INF version 5.3,
            // the title reads "Конвертер XBRL (2.10) - A  Версия таксономии: 5.3".
            title = $"{title} - {Package.Name}  Версия таксономии: {taxVersion}";
          }
          else
          {
            title = $"{title} - {Package.Name}  Версия таксономии: {Package.Version}";
          }

        }
        return title;
      }
    }

    private string programVersion;
    public string ProgramVersion
    {
      get
      {
        // Computed once and cached; a missing assembly version gives an empty string.
        if (programVersion == null)
        {
          string versionStr = Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();
          programVersion = versionStr == null ? "" : versionStr.Substring(0, versionStr.IndexOf('.', 4));
        }
        return programVersion;
      }
    }

    /// <summary>
    /// Name, abort prompt and token source of the one running operation. The token source doubles
    /// as the "operation in progress" marker checked by AsyncOperationInit and the IsBusy setter.
    /// </summary>
    internal string CurrentAsyncOperation { get; private set; }
    internal string CurrentAsyncOperationAbortConfirmationMessage { get; private set; }
    internal CancellationTokenSource CurentAsyncOperationCancellationTokenSource { get; private set; }

    /// <summary>
    /// Starts a tracked operation: it resets progress and extra info, shows the stop, progress and
    /// extra info panels only if asked, and sets IsBusy last. For example,
    /// AsyncOperationInit("Загрузка", msg, isProgressEnabled: true) sets ProgressValue to 0, shows
    /// the progress bar and hides the stop button.
    /// </summary>
    internal void AsyncOperationInit(string operationName, string abortConfirmation, bool isProgressEnabled = false, bool isOperationStopEnabled = false, bool isOperationAdditionalInfoEnabled = false)
    {
      // A second Init before AsyncOperationFinish throws, naming the operation that is already
      // running.
      if (CurentAsyncOperationCancellationTokenSource != null) { throw new Exception("В данный момент уже выполняется другая операция (\"" + CurrentAsyncOperation + "\")"); }
      CurrentAsyncOperation = operationName;
      BusyContent = operationName;
      ProgressValue = 0.0;
      CurrentAsyncOperationAbortConfirmationMessage = abortConfirmation;
      // Creating the source marks an operation as running; from now on the IsBusy setter ignores
      // attempts to set false.
      CurentAsyncOperationCancellationTokenSource = new CancellationTokenSource();
      IsOperationProgressEnabled = isProgressEnabled;
      IsOperationStopEnabled = isOperationStopEnabled;
      IsOperationAdditionalInfoEnabled = isOperationAdditionalInfoEnabled;
      OperationAdditionalInfo = "";
      IsCurrentOperationCancelled = false;
      IsBusy = true;
    }

    /// <summary>
    /// Ends the tracked operation and returns whether cancellation was requested on its token. With
    /// no operation running it changes nothing and returns false.
    /// </summary>
    internal bool AsyncOperationFinish()
    {
      if (CurentAsyncOperationCancellationTokenSource != null)
      {
        // Read before the source is disposed, since the token is not used after disposal.
        bool result = CurentAsyncOperationCancellationTokenSource.IsCancellationRequested;
        BusyContent = "";
        CurrentAsyncOperation = "";
        CurrentAsyncOperationAbortConfirmationMessage = "";
        IsOperationProgressEnabled = false;
        IsOperationStopEnabled = false;
        IsCurrentOperationCancelled = false;
        IsOperationAdditionalInfoEnabled = false;
        CurentAsyncOperationCancellationTokenSource.Dispose();



        // Clearing the source under the same lock the IsBusy setter uses keeps the setter's check
        // and this clear from interleaving.
        lock (_setIsBusyLock)
        {

          CurentAsyncOperationCancellationTokenSource = null;


        }

        // Only now does the IsBusy setter accept false, because the source was set to null just
        // above.
        IsBusy = false;
        return result;
      }
      else
      {
        return false;
      }

    }

    public XbrlConverter.App.UIDialogs.AssertionLogControlViewModel AssertionLogControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.PeriodCompareLogControlViewModel PeriodCompareLogControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.LoadLogControlViewModel LogLoadControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.TableFilterControlViewModel TableFilterControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.TreeFilterControlViewModel TreeFilterControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.TableSearchControlViewModel TableSearchControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.PackageFilesControlViewModel PackageFilesControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.TreeSearchControlViewModel TreeSearchControlVM { get; private set; }
    public XbrlConverter.App.UIDialogs.PackagePeriodsContolViewModel PackagePeriodsControlVM { get; private set; }

    public XbrlConverter.App.UIDialogs.DocControlViewModel DocControlVM { get; private set; }

    /// <summary>
    /// Starts as true.
    /// </summary>
    public bool DecimalsUnitsAllRolesMode { get; set; } = true;


    private List<LogLoadCsvRecord> _lstLogLoadCsv;
    private List<LogLoadXlsxRecord> _lstLogLoadXlsx;


    /// <summary>
    /// Services are resolved from the default Ioc container when the object is created; GetService
    /// gives null for a service that was never registered.
    /// </summary>
    private readonly IDialogService _dialogService = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<IDialogService>();
    private XbrlConverter.Services.IFilterService _filter = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.IFilterService>();

    private XbrlConverter.Services.IDocService _doc = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.IDocService>();

    private string _busyContent = "Обработка данных";
    /// <summary>
    /// The setter notifies on every assignment, even when the text does not change.
    /// </summary>
    public string BusyContent
    {
      get
      {
        return _busyContent;
      }
      set
      {
        _busyContent = value;
        OnPropertyChanged(nameof(BusyContent));
      }
    }

    /// <summary>
    /// Guards both the IsBusy setter and the clearing of the token source in AsyncOperationFinish.
    /// </summary>
    private readonly object _setIsBusyLock = new object();

    private bool _isBusy = false;

    public bool IsBusy
    {
      get
      {
        // The window counts as busy if either the general flag or TableIsBusy is set, so clearing
        // _isBusy alone does not end the busy state while the table is busy.
        return (_isBusy || TableIsBusy);
      }
      set
      {

        lock (_setIsBusyLock)
        {
          // While a tracked operation is running, a request to clear busy returns early without a
          // notification; only AsyncOperationFinish ends that busy state.
          if (!value && CurentAsyncOperationCancellationTokenSource != null)
          {
            return;
          }

          _isBusy = value;
          if (!_isBusy)
          {
            // Puts back the default text so the next busy period that does not set its own text
            // shows the default.
            BusyContent = "Обработка данных";
          }
          OnPropertyChanged(nameof(IsBusy));
        }

      }
    }
    private bool _isOperationProgressEnabled = false;
    public bool IsOperationProgressEnabled
    {
      get
      {
        return _isOperationProgressEnabled;
      }
      set
      {
        _isOperationProgressEnabled = value;
        OnPropertyChanged(nameof(IsOperationProgressEnabled));
      }
    }
    private bool _isOperationStopEnabled = false;
    public bool IsOperationStopEnabled
    {
      get
      {
        return _isOperationStopEnabled;
      }
      set
      {
        _isOperationStopEnabled = value;
        OnPropertyChanged(nameof(IsOperationStopEnabled));
      }
    }
    private bool _isCurrentOperationCancelled = false;
    public bool IsCurrentOperationCancelled
    {
      get
      {
        return _isCurrentOperationCancelled;
      }
      set
      {
        _isCurrentOperationCancelled = value;
        OnPropertyChanged(nameof(IsCurrentOperationCancelled));
      }
    }

    private bool _isOperationAdditionalInfoEnabled = false;
    public bool IsOperationAdditionalInfoEnabled
    {
      get
      {
        return _isOperationAdditionalInfoEnabled;
      }
      set
      {
        _isOperationAdditionalInfoEnabled = value;
        OnPropertyChanged(nameof(IsOperationAdditionalInfoEnabled));
      }
    }

    private string _operationAdditionalInfo = "";
    public string OperationAdditionalInfo
    {
      get
      {
        return _operationAdditionalInfo;
      }
      set
      {
        _operationAdditionalInfo = value;
        OnPropertyChanged(nameof(OperationAdditionalInfo));
      }
    }

    /// <summary>
    /// Reset to 0.0 by AsyncOperationInit; the setter notifies on every assignment.
    /// </summary>
    private double _progressValue = 0.0;
    public double ProgressValue
    {
      get
      {
        return _progressValue;
      }
      set
      {
        _progressValue = value;
        OnPropertyChanged(nameof(ProgressValue));
      }
    }

    /// <summary>
    /// Read through _data on each access; this property raises no notification itself, which is why
    /// ClearLogsAndFootNotes raises one by name.
    /// </summary>
    public PackageModel Package
    {
      get
      {
        return _data.Package;
      }
    }

    /// <summary>
    /// Asks about saving only when the package was opened in package mode and has changes; with no
    /// package, another open mode or no changes it returns at once. If the user declines, the
    /// changes are left as they are.
    /// </summary>
    public async Task CheckWorkPackage()
    {

      if (Package != null)
      {
        if (Package.OpenMode == OpenModeEnum.package && Package.IsChanged)
        {
          var answer = await SingletonDialogService.AskUser("Пакет \"" + Package.Name + "\" не сохранен, сохранить? ");
          if (answer)
          {
            SavePackageCommandExecute();
          }
        }
      }

    }

    private AsyncRelayCommand _helpProgramCommand;
    public AsyncRelayCommand HelpProgramCommand
    {
      get
      {
        return _helpProgramCommand ?? (_helpProgramCommand = new AsyncRelayCommand(() => _uex.Invoke(HelpProgramCommandExecute)));
      }
    }

    private AsyncRelayCommand _updateProgramCommand;
    public AsyncRelayCommand UpdateProgramCommand
    {
      get
      {
        // Disabled while validation is running.
        return _updateProgramCommand ?? (_updateProgramCommand = new AsyncRelayCommand(() => _uex.Invoke(UpdateProgramCommandExecute), () => !IsValidationRunning));
      }
    }


    #region Работы с пакетом

    private AsyncRelayCommand _createPackageCommand;
    private AsyncRelayCommand _editPackageCommand;
    private AsyncRelayCommand _savePackageCommand;

    private AsyncRelayCommand _setFilterFromFactDataCommand;
    private AsyncRelayCommand _editOpenDimensionsCommand;

    private AsyncRelayCommand _openPackageCommand;
    private AsyncRelayCommand _closePackageCommand;
    private AsyncRelayCommand _loadReportDataCommand;
    private AsyncRelayCommand _exitCommand;
    private AsyncRelayCommand _taxonomyDataCommand;
    private AsyncRelayCommand _setDecimalsForReportCommand;
    private AsyncRelayCommand _treeTaxonomyExportToExcelCommand;
    private AsyncRelayCommand _setSettingsCommand;
    private AsyncRelayCommand _createReportingPackegeCommand;

    public AsyncRelayCommand СreateReportingPackegeCommand
    {
      get
      {
        // Needs a loaded package, no validation running, and an open mode other than the enum's
        // default value.
        return _createReportingPackegeCommand ?? (_createReportingPackegeCommand = new AsyncRelayCommand(() => _uex.Invoke(СreateReportingPackegeCommandExecute),
          () => Package != null && !IsValidationRunning && Package.OpenMode != default(OpenModeEnum)));
      }
    }


    #endregion // Работы с пакетом  

    #region Validation
    RelayCommand _validateInstanceCommand;
    public RelayCommand ValidateInstanceCommand
    {
      get
      {
        // A plain RelayCommand, so it runs its handler synchronously; it is disabled with no
        // package or while validation is running.
        return _validateInstanceCommand ??
          (_validateInstanceCommand = new RelayCommand(() => _uex.Invoke(ValidateInstanceCommandWindowExecute), () => Package != null && !IsValidationRunning));
      }
    }

    private AsyncRelayCommand _validatePrevPeriodInstanceCommand;
    public AsyncRelayCommand ValidatePrevPeriodInstanceCommand
    {
      get
      {
        // Enabled only when a package is loaded and has at least one context period; a null
        // ContextPeriods list counts as none.
        return _validatePrevPeriodInstanceCommand ?? (_validatePrevPeriodInstanceCommand = new AsyncRelayCommand(() => _uex.Invoke(ValidatePrevPeriodInstanceCommandExecute),
          () =>
          {
            if (Package != null)
            {
              if (Package?.ContextPeriods != null)
              {
                return Package.ContextPeriods.Count > 0;
              }
            }
            return false;
          }));
      }
    }

    private AsyncRelayCommand<KeyEventArgs> _previewKeyDown_Window;
    public AsyncRelayCommand<KeyEventArgs> PreviewKeyDown_Window
    {
      get
      {
        // The key event args are passed through to PreviewKeyDown_WindowExecute.
        return _previewKeyDown_Window ?? (_previewKeyDown_Window = new AsyncRelayCommand<KeyEventArgs>(e => _uex.Invoke(PreviewKeyDown_WindowExecute, e)));
      }
    }

    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    private List <XbrlCsvLogItem>  _xbrlCsvLog = new List<XbrlCsvLogItem>() ;

    private AsyncRelayCommand validateXbrlCsvCommand;

    private AsyncRelayCommand stopXbrlCsvCheckCommand;

    private RelayCommand excelXbrlCsvCheckCommand;

    private RelayCommand appLogXbrlCsvCheckCommand;

    private XbrlConverter.Services.IXbrlCsvValidator _validator;
    private bool isValidationRunning = false;

    private bool saveIsPinnedXbrlCsvLog = false;
    private bool isPinnedXbrlCsvLog = false;
    private bool isActiveXbrlCsvLog = false;


    public string progressXbrlCsvInfo = "";
    public int progressXbrlCsvPercent = 0;
    private ProgressStatus progressXbrlCsv;

    #endregion //Validation

    #region EditTableModel
    private AsyncRelayCommand _linkFootNoteCommand;
    private AsyncRelayCommand _unLinkFootNoteCommand;
    private AsyncRelayCommand _newFootNoteCommand;
    private AsyncRelayCommand _editFootNoteCommand;
    private AsyncRelayCommand _deleteFootNoteCommand;
    private AsyncRelayCommand _closeFootNoteCommand; 
    private AsyncRelayCommand _saveFootNoteCommand;


    private bool flEdit_FootNote = false;
    private bool _addFootNoteVisibility;
    private string _footNoteText;
    private ObservableCollection<FootNoteVM> _listFootNotes;
    private FootNoteVM _selectedFootNoteItem = null;


    #endregion

    #region MainTableCommands
  
    private bool _flagTableCellValueChanged = false;
 
    private UserEditModeEnum _userEditMode;
    private IDockable _activeDockable = null;
    private bool _treeIsActive;
    private bool _tableIsActive = true;
    private bool isSelectedZHeaderChanged = false;
    /// <summary>
    /// Признак фильтрации таблиц/дерева
    /// </summary>
    private bool _isTableFilterVisible = true;

    private bool _tableIsBusy;
    private bool _selectedTableIsOpen = false;
    private TableModel _selectedTableUi;

    private string _selectedTableText;

    int toolTipDelay = 50000000;

    private ObservableCollection<TableModel> _tables = new ObservableCollection<TableModel>() { new TableModel("1", "1"), new TableModel("2", "3") };

    /// <summary>
    ///Выбранная в выпадающем таблица 
    /// </summary>
    private TableModel _selectedTable = null;

    private string focusedTab;

    #region for table cells sync
    private ObservableCollection<ITableCell> _selectedTableValues = null;
    private RelayCommand _tableChangedCommand;

    private XbrlConverter.Services.ICellSyncService _cellSync = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<XbrlConverter.Services.ICellSyncService>();

    private bool _tablesLoaded = false;
    private ObservableCollection<TableRow> view;
    private ObservableCollection<GridViewColumn> columns;
    private ObservableCollection<GridViewColumnGroup> columnGroups;
    public IScrollable tableDataGridScroll;
    private AxisZ _selectedAzisZ;
    public RelayCommand<object> SelectionChangedValueCommand { get; private set; }
    private bool calledAzisZSelected = false;
    private object locker = new object();
    private AxisZHeaders _zHeaders;
    private Panel tableHeaders;

    FlatTreeDataGridSource<TableRow> tableSource;

    #endregion for table cells sync

    private string _searchId;
    private TreeSearchResult _treeSearchId = null;

    private Panel _zPanel;

    private bool _showColumnHeaders;

    private Unit _tableSelectedUnit = null;
    private int? _tableDecimals = null;

    #region CmdForUnit

    private AsyncRelayCommand _unitChangedCommand;
    private AsyncRelayCommand _changeDecimalCommand;

    private AsyncRelayCommand _saveUnitCommand;
    private AsyncRelayCommand _saveDecimalCommand;
    private AsyncRelayCommand _editPeriodDataCommand;

    #endregion
    #endregion

    #region Tree Work
    private ObservableCollection<TreeItem> _treeRoles;
    private bool selectedTreeRoleIsOpen = false;
    private TreeItem _selectedTreeRoleUi;
    private TreeItem _selectedTreeRole;
    private ObservableCollection<TreeItem> _treeCubes;
    private HierarchicalTreeDataGridSource<TreeItem> treeCubesH;
    private TreeItem _selectedTreeCube;
    private bool _treeIsBusy; 
    private TreeItemHypercube _currentTreeHypercube;

    /// <summary>В этой колекции хранится значение выбранной ячейки</summary>
    private ObservableCollection<ITableCell> _selectedTreeValues = null;

    /// <summary>
    ///Коллекция для отоброжения таблицы в Дереве 
    /// </summary>
    private ObservableCollection<TreeItem> _treeItems;

    private ObservableCollection<GridViewColumn> treeColumns;
    private Unit _treeSelectedUnit;
    private int? _treeDecimals;

    private int toolTipDelayTree = 50000000;


    #region TreeCmd

    private AsyncRelayCommand _treeUnitChangedCommand;
    private AsyncRelayCommand _treeChangeDecimalCommand;

    private AsyncRelayCommand _treeSaveUnitCommand;
    private AsyncRelayCommand _treeSaveDecimalCommand;

    #endregion
    #endregion Tree

    /// <summary>
    /// Starts two independent background tasks and returns without waiting for either. The first
    /// clears the temp update folder before it runs the program auto-update, in that order; the
    /// second updates taxonomies from the URL stored under UpdateTaxonomiesUrlDefault.
    /// </summary>
    public void RunAutoUpdate()
    {
      Task.Run(() =>
      {
        XbrlConverter.App.UIDialogs.UpdateProgramDlg.UpdateProgramControlViewModel.ClearUpdateDirectory(_path.TempFolderPath);
        XbrlConverter.App.UIDialogs.UpdateProgramDlg.UpdateProgramControlViewModel.AutoUpdateSoftware(_config, SingletonDialogService, _path.TempFolderPath);
      });
      Task.Run(() =>
      {
        XbrlConverter.App.UIDialogs.TaxonomyUpdateDlg.TaxonomyUpdateControlViewModel.UpdateTaxonomies(_config.GetConfigurationValue<string>("UpdateTaxonomiesUrlDefault"));
      });
    }

    /// <summary>
    /// Sets both load logs to null.
    /// </summary>
    public void ClearLoadLogs()
    {
      LogLoadCsv = null;
      LogLoadXlsx = null;
    }

    /// <summary>
    /// Resets footnote editing, drops the package's footnote link when a package exists, and clears
    /// the load, assertion and period compare logs.
    /// </summary>
    public void ClearLogsAndFootNotes()
    {
      FootNoteText = "";
      AddFootNoteVisibility = false;
      if (Package != null) { Package.FootNoteLink = null; }
      if (ListFootNotes != null) { ListFootNotes = null; }
      ClearLoadLogs();
      AssertionLogControlVM.ClearAll();
      PeriodCompareLogControlVM.Clear();

      // Package and WindowTitle are computed properties with no change events of their own, so
      // bindings are refreshed by name here.
      OnPropertyChanged(nameof(Package));
      OnPropertyChanged(nameof(WindowTitle));
    }
  }
}
