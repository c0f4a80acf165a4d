/*
 * Backs the dialog that creates a package or edits the current one. Init runs on each load, picks
 * the mode from whether _data.Package is null and restores the form. The setters then cascade:
 * choosing a taxonomy version or Year rebuilds the period tree from that version's
 * entry_point.xml, and choosing a period fills in the dates and the entry point. The indexer
 * validates the name, folder, OgrnValue and dates, and apply builds or updates a PackageModel and
 * then saves, moves or renames it. In edit mode the taxonomy parameters are copied into a separate
 * calculation context, shown in View, recalculated along a dependency graph and written back by
 * ApplyChanges.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HanumanInstitute.MvvmDialogs;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Config;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Utilities;
using XPath2ExpressionNet;
using ZipStreamExt = XbrlConverter.Model.ZipStreamExt;

namespace XbrlConverter.App.UIDialogs.PackageEditDlg;

public partial class PackageEditControlViewModel : XbrlConverterBaseViewModel, IViewClosing, IRecalcValues
{
    /// <summary>
    /// Characters the indexer rejects in a package name; it reports the first one found, in list
    /// order. The list includes the slashes and the colon, so a name cannot point into another
    /// folder.
    /// </summary>
    private static List<string> prohibitedSigns = new List<string>
    {
        "*",
        "|",
        "<",
        ">",
        "?",
        "/",
        "\"",
        ":",
        "\\",
        "?"
    };

    /// <summary>
    /// Characters rejected in the storage folder path. Unlike the name list it leaves out ':', '\'
    /// and '/', which a full path with a drive root needs.
    /// </summary>
    private static List<string> prohibitedSignsForDirectoryPath = new List<string>
    {
        "*",
        "|",
        "<",
        ">",
        "?",
        "\""
    };

    /// <summary>
    /// Resolved from the service container when the view model is constructed; ApplyChanges uses
    /// its Tables and CollapseAllNodes.
    /// </summary>
    private readonly MainViewModel _mvm = Ioc.Default.GetService<MainViewModel>();


    private string _packageName;

    private string _packageFolderPath;

    private DateTime? _startDate;

    private DateTime? _endDate;

    private string _version;

    /// <summary>
    /// Init sets this false in edit mode, where the version is taken from the package rather than
    /// chosen.
    /// </summary>
    private bool _taxomInfoListIsEnabled = true;
    private string _xsdPointEntryName;

    private string _ogrnValue;

    private int? _year;

    private EntryPoint _currentEntryPoint;

    private ObservableCollection<EntryPoint> _entryPoints;

    private ItemListTaxomInfo _currentTaxonomInfo;

    private ObservableCollection<ItemListTaxomInfo> _taxomInfoList;

    private AsyncRelayCommand _applyPackageNameCommand;

    private AsyncRelayCommand _cancelPackageNameCommand;

    private AsyncRelayCommand _selectedPackagePathFolderCommand;

    private AsyncRelayCommand _selectedXsdPointEntryCommand;

    private object _selectedItem_ReportPeriod;

    private bool _applyPackageNameCommandCanExecute = true;

    private ObservableCollection<NFOType> _itemsNFOTypes;

    private ObservableCollection<ReportType> _itemsReportTypes;

    private ObservableCollection<ReportPeriodType> _itemsReportPeriodTypes;

    /// <summary>
    /// True when Init found no current package; most branches between creating and editing test
    /// this field or IsNew.
    /// </summary>
    private bool _isNew;

    /// <summary>
    /// The package's entry point, set by Init's edit branch before the taxonomy list loads. While
    /// it is non-null, LoadTreeEntryPoints keeps only the tree branches that lead to this entry
    /// point.
    /// </summary>
    private EntryPoint _entryPointForEditPackage;

    /// <summary>
    /// Folder and name the package had when editing began. ApplyPackageNameCommandExecute compares
    /// them with the current values to choose between moving files, renaming, or neither. Both stay
    /// null for a new package, so a new package always counts as having a changed folder.
    /// </summary>
    private string _oldDir;

    private string _oldPackageName;

    private bool isSaveOGRN;

    [ObservableProperty]
    private string? windowTitle;

    /// <summary>
    /// Raised by Init and cleared at the end of SetStartEndParametersData.
    /// </summary>
    private bool init;

    /// <summary>
    /// The getter always returns the same anchor string and ignores whatever the setter stored in
    /// the base property.
    /// </summary>
    public override string HelpKey
    {
        get
        {
            return "#_Toc8653342";
        }
        set
        {
            base.HelpKey = value;
        }
    }

    /// <summary>
    /// Resets the form fields to the empty state of a new package, with the year set to the current
    /// one. Setting Year reloads the tree only if the year differs and a taxonomy is selected.
    /// Clearing CurrentTaxonomInfo then empties EntryPoints and CurrentEntryPoint through its
    /// setter.
    /// </summary>
    public void Clear()
    {
        PackageName = "";
        PackageFolderPath = "";
        StartDate = null;
        EndDate = null;
        Year = DateTime.Now.Year;
        CurrentEntryPoint = null;
        EntryPoints = new ObservableCollection<EntryPoint>();
        CurrentTaxonomInfo = null;
        TaxomInfoList = new ObservableCollection<ItemListTaxomInfo>();
        TaxomInfoListIsEnabled = true;
        PackageFolderPath = "";
        OgrnValue = "";
    }

    /// <summary>
    /// Restores the dialog state from _data.Package, or prepares an empty form when there is none.
    /// Order matters because the setters cascade: Year and the edit-mode entry point must be in
    /// place before GetTaxonomyList selects a version, since that selection rebuilds the period
    /// tree using both.
    /// </summary>
    public void Init()
    {
        try
        {
            _isNew = _data.Package == null;
            init = true;
            if (_isNew)
            {
                WindowTitle = "Создание пакета";
                PackageName = "";
                StartDate = null;
                EndDate = null;
                Year = DateTime.Now.Year;
                CurrentEntryPoint = null;
                EntryPoints = new ObservableCollection<EntryPoint>();
                CurrentTaxonomInfo = null;
                TaxomInfoList = new ObservableCollection<ItemListTaxomInfo>();
                // Fills TaxomInfoList and selects a default version. Through the
                // CurrentTaxonomInfo setter this reads the entry points and builds the period tree
                // for the year just set.
                GetTaxonomyList();
                TaxomInfoListIsEnabled = true;
                PackageFolderPath = "";
                // Fifteen underscores show the mask as empty; the setter strips them, so OgrnValue
                // ends up empty.
                OgrnValueMasked = "".PadRight(15, '_');
                OgrnValue = "";
                IsPeriodsTabEnabled = false;
                // The saved OgrnValue is used only when saving it was switched on. The last
                // package file path supplies the default folder through its directory part: a file
                // C:\Reports\Report1.pkg gives C:\Reports.
                if (_pkg.Settings != null)
                {
                    IsSaveOGRN = _pkg.Settings.IsSaveOGRN;
                    if (IsSaveOGRN)
                    {
                        OgrnValueMasked = _pkg.Settings.OgrnValue.PadRight(15, '_');
                    }

                    if (!string.IsNullOrEmpty(_pkg.Settings.LastFolderPacketPath))
                    {
                        PackageFolderPath = Path.GetDirectoryName(_pkg.Settings.LastFolderPacketPath);
                    }
                }
            }
            else
            {
                WindowTitle = "Редактирование пакета";
                // Pads a 13-character value with two underscores so it fills the 15-position mask.
                OgrnValueMasked = _data.Package.OgrnValue.PadRight(15, '_');
                PackageName = _data.Package.Name;
                PackageFolderPath = _data.Package.PathForPackage;
                // Year comes from the period end, so a period ending in December shows that
                // December's year. While no taxonomy is selected yet, setting it loads nothing.
                Year = _data.Package.CurrentContextPeriod.EndDate.Year;
                CurrentEntryPoint = _data.Package.EntryPoint;
                // Must be set before GetTaxonomyList below, whose version selection rebuilds the
                // tree filtered to this entry point.
                _entryPointForEditPackage = _data.Package.EntryPoint;
                StartDate = _data.Package.CurrentContextPeriod.StartDate;
                EndDate = _data.Package.CurrentContextPeriod.EndDate;
                TaxomInfoList = new ObservableCollection<ItemListTaxomInfo>();
                GetTaxonomyList();
                // Replaces the default version picked by GetTaxonomyList with the package's own,
                // which rebuilds the tree again. If no loaded, complete taxonomy has that version,
                // the setter clears CurrentEntryPoint. The path on the next line then throws, and
                // the catch logs and rethrows the exception.
                CurrentTaxonomInfo = TaxomInfoList.Where((ItemListTaxomInfo f) => f.Ver == _data.Package.Version).FirstOrDefault();
                TaxomInfoListIsEnabled = false;
                // Full path of the entry point schema: taxonomy folder, then version, then
                // PathToXsd with its leading slashes trimmed. Path.Combine would treat a rooted
                // last part as replacing everything before it.
                XsdPointEntryName = Path.Combine(_path.TaxonomyFolderPath, _data.Package.Version, CurrentEntryPoint.PathToXsd.TrimStart('/'));
                _oldDir = PackageFolderPath;
                _oldPackageName = PackageName;
                IsPeriodsTabEnabled = true;
                if (_pkg.Settings != null)
                {
                    IsSaveOGRN = _pkg.Settings.IsSaveOGRN;
                }

                // Copies the package's parameter values into the calculation context, then builds
                // View from them. RecalcValues and ApplyChanges both rely on this having run.
                InitParameters();
                RefreshParametersView();
                // Marks the period in the tree that matches the package. The end date passed is
                // EndPeriod when the package has one, otherwise the end of its current context
                // period.
                SetSelectedReportPeriod(ItemsNFOTypes, _entryPointForEditPackage.ReportPeriodType, _data.Package.CurrentContextPeriod.StartDate, ((!_data.Package.EndPeriod.HasValue) ? _data.Package.CurrentContextPeriod.EndDate : _data.Package.EndPeriod.Value), CurrentEntryPoint.PathToXsd);
            }
        }
        catch (Exception ex)
        {
            _logger.Error("PackageControlViewModel", ex);
            throw ex;
        }
    }

    /// <summary>
    /// Builds the four-level tree bound to the period selector from the version's entry_point.xml:
    /// NFO types, their report types, their report period types and, for each of those, the periods
    /// of the selected Year. In edit mode every level is narrowed to the ids of the package's entry
    /// point, so the user can only pick periods of that entry point.
    /// </summary>
    private void LoadTreeEntryPoints()
    {
        if (CurrentTaxonomInfo == null)
        {
            return;
        }

        // Keeps Version in step with the selected taxonomy, since the entry_point.xml path below
        // is built from Version.
        if (CurrentTaxonomInfo.Ver != Version)
        {
            Version = CurrentTaxonomInfo.Ver;
        }

        EntryPointLink entryPointLink = new EntryPointLink
        {
            PathEntryPointUnion_xml = Path.Combine(_path.GetPathToTaxonomy(Version), "META-INF/entry_point.xml")
        };
        // Edit mode keeps only the NFO type whose id is NFOType joined to NFOTypeRus by an
        // underscore; with NFOType A and NFOTypeRus B the id is A_B.
        ObservableCollection<NFOType> itemsNFOTypes = new ObservableCollection<NFOType>(((_entryPointForEditPackage != null) ? entryPointLink.GetNFOTypes().Where((NFOType f) => f.Id == _entryPointForEditPackage.NFOType + "_" + _entryPointForEditPackage.NFOTypeRus) : entryPointLink.GetNFOTypes()));
        foreach (NFOType nfoType in itemsNFOTypes)
        {
            // A stored ReportType that already contains '#' is used as the full id. Otherwise the
            // id is rebuilt as the NFO id, '#', then ReportTypeRus, for example A_B#C.
            nfoType.ReportTypes = new List<ReportType>((_entryPointForEditPackage != null) ? entryPointLink.GetReportType(nfoType).Where((ReportType f) => f.Id == (((!_entryPointForEditPackage.ReportType.Contains("#")) ? $"{_entryPointForEditPackage.NFOType}_{_entryPointForEditPackage.NFOTypeRus}#{_entryPointForEditPackage.ReportTypeRus}" : _entryPointForEditPackage.ReportType))) : entryPointLink.GetReportType(nfoType));
            foreach (ReportType reportType in nfoType.ReportTypes)
            {
                // Period type ids follow the same scheme one level down, such as A_B#C#q for
                // period type q, unless the stored value already contains '#'. In edit mode, types
                // whose id ends in #mods are kept whatever the entry point.
                reportType.ReportPeriodTypes = new List<ReportPeriodType>((_entryPointForEditPackage != null) ? entryPointLink.GetReportPeriodType(nfoType, reportType).Where((ReportPeriodType f) => f.Id == (_entryPointForEditPackage.ReportPeriodType.Contains("#") ? _entryPointForEditPackage.ReportPeriodType : $"{_entryPointForEditPackage.NFOType}_{_entryPointForEditPackage.NFOTypeRus}#{_entryPointForEditPackage.ReportTypeRus}#{_entryPointForEditPackage.ReportPeriodType}") || f.Id.EndsWith("#mods")) : entryPointLink.GetReportPeriodType(nfoType, reportType));
                foreach (ReportPeriodType item in reportType.ReportPeriodTypes)
                {
                    // Periods depend on Year, which is why the Year setter rebuilds the whole
                    // tree.
                    List<ReportPeriod> list = new List<ReportPeriod>(entryPointLink.GetReportPeriod(item, Year));
                    for (int i = 0; i < list.Count; i++)
                    {
                        ReportPeriod rp = list[i];
                        // Detaching before attaching keeps at most one subscription per period
                        // object, even if the same object is handed out again, so a date change
                        // raises Rp_PropertyChanged once.
                        rp.PropertyChanged -= Rp_PropertyChanged;
                        rp.PropertyChanged += Rp_PropertyChanged;
                    }

                    item.ReportPeriodes = list;
                }
            }
        }
        // Assigned once the tree is filled: its levels don't notify, so a tree bound earlier shows no children.
        ItemsNFOTypes = itemsNFOTypes;
    }

    /// <summary>
    /// Expands the tree down to the period types that belong to the package's entry point and
    /// selects the period that matches the package. Throws ArgumentNullException when
    /// reportPeriodType is empty or itemsNFOTypes is null.
    /// </summary>
    private void SetSelectedReportPeriod(ObservableCollection<NFOType> itemsNFOTypes, string reportPeriodType, DateTime startDate, DateTime endDate, string pathToXsd)
    {
        if (string.IsNullOrEmpty(reportPeriodType))
        {
            throw new ArgumentNullException("reportPeriodType");
        }

        if (itemsNFOTypes == null)
        {
            throw new ArgumentNullException("itemsNFOTypes");
        }

        using IEnumerator<NFOType> enumerator = ItemsNFOTypes.GetEnumerator();
        while (enumerator.MoveNext())
        {
            NFOType n = enumerator.Current;
            n.IsExpanded = true;
            foreach (ReportType reportType in n.ReportTypes)
            {
                reportType.IsExpanded = true;
                // A period type matches when its own entry point has the given xsd path. It also
                // matches when the first of its OdsEntryPoints with the given report period type
                // has that path.
                foreach (ReportPeriodType rpt in from rp in reportType.ReportPeriodTypes
                    where (rp.EntryPoint != null && rp.EntryPoint.PathToXsd == pathToXsd) || (rp.OdsEntryPoints != null && rp.OdsEntryPoints.FirstOrDefault((EntryPoint r) => r.ReportPeriodType == reportPeriodType)?.PathToXsd == pathToXsd)
                    select rp)
                {
                    rpt.IsExpanded = true;
                    // Matching types are expanded. Periods are marked only in a type whose id ends
                    // with '#' plus the period type, or with #mods; for type q an id A_B#C#q
                    // qualifies.
                    if (!rpt.Id.EndsWith("#" + reportPeriodType) && !rpt.Id.EndsWith("#mods"))
                    {
                        continue;
                    }

                    // For types r, d and w the first period is taken and given the package's own
                    // dates. For the other types, the period whose EndDate equals the package end
                    // date is selected and every other period in that type is deselected.
                    if (reportPeriodType.Equals("r") || reportPeriodType.Equals("d") || reportPeriodType.Equals("w"))
                    {
                        ReportPeriod rp = rpt.ReportPeriodes.FirstOrDefault();
                        if (rp != null)
                        {
                            rp.IsSelected = true;
                            rp.EndDate = endDate;
                            rp.StartDate = startDate;
                        }
                    }
                    else
                    {
                        foreach (ReportPeriod rp2 in rpt.ReportPeriodes)
                        {
                            if (rp2.EndDate == endDate)
                            {
                                rp2.IsSelected = true;
                            }
                            else
                            {
                                rp2.IsSelected = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Changing the year rebuilds the tree for that year. When there was a year before, it also
    /// drops the selected period, which clears CurrentEntryPoint; going from null to a year keeps
    /// the selection. The notifications at the end are raised even when the value did not change,
    /// and a null year leaves the old tree in place.
    /// </summary>
    public int? Year
    {
        get
        {
            return _year;
        }
        set
        {
            int? year = _year;
            if (_year != value)
            {
                _year = value;
                if (_year.HasValue)
                {
                    LoadTreeEntryPoints();
                    if (year.HasValue)
                    {
                        SelectedItem_ReportPeriod = null;
                    }
                }
            }

            OnPropertyChanged("Year");
            OnPropertyChanged("ErrorYearToolTip");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    public bool IsEntryPointNotEmpty => CurrentEntryPoint != null;

    private bool _isPeriodsTabEnabled;

    /// <summary>
    /// Backing store for OgrnValueMasked; it holds the masked text, underscores included.
    /// </summary>
    public string? _ogrnValueMasked;

    /// <summary>
    /// Bound to the masked input. Every set also sets OgrnValue to the text with all underscores
    /// removed. So 1234567890123__ gives a 13-character value that passes the length rule, while a
    /// partly filled mask gives a length that fails it.
    /// </summary>
    public string OgrnValueMasked
    {
        get
        {
            return _ogrnValueMasked;
        }
        set
        {
            _ogrnValueMasked = value;
            OgrnValue = value?.Replace("_", "");
            OnPropertyChanged("OgrnValueMasked");
            OnPropertyChanged("OgrnValue");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// The plain value checked by the indexer and the apply command; setting it directly leaves
    /// OgrnValueMasked unchanged.
    /// </summary>
    public string OgrnValue
    {
        get
        {
            return _ogrnValue;
        }
        set
        {
            _ogrnValue = value;
            OnPropertyChanged("OgrnValue");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Full path of the chosen entry point schema; apply returns at once while it is empty.
    /// </summary>
    public string XsdPointEntryName
    {
        get
        {
            return _xsdPointEntryName;
        }
        set
        {
            _xsdPointEntryName = value;
            OnPropertyChanged("XsdPointEntryName");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Init sets this true only in edit mode, where View holds parameters to edit.
    /// </summary>
    public bool IsPeriodsTabEnabled
    {
        get { return _isPeriodsTabEnabled; }
        set
        {
            _isPeriodsTabEnabled = value;
            OnPropertyChanged("IsPeriodsTabEnabled");
        }
    }

    /// <summary>
    /// Selecting a version reloads EntryPoints from that version's entry_point.xml and rebuilds the
    /// period tree. Null clears EntryPoints and CurrentEntryPoint. Year is raised as well.
    /// </summary>
    public ItemListTaxomInfo CurrentTaxonomInfo
    {
        get
        {
            return _currentTaxonomInfo;
        }
        set
        {
            _currentTaxonomInfo = value;
            OnPropertyChanged("CurrentTaxonomInfo");
            OnPropertyChanged("Year");
            GetEntryPointList();
            LoadTreeEntryPoints();
        }
    }

    public ObservableCollection<ItemListTaxomInfo> TaxomInfoList
    {
        get
        {
            return _taxomInfoList;
        }
        set
        {
            _taxomInfoList = value;
            OnPropertyChanged("TaxomInfoList");
        }
    }

    /// <summary>
    /// Set by the tree when the user picks a node; only ReportPeriod nodes count, and any other
    /// node or null clears CurrentEntryPoint. For a period it copies the package dates, limits the
    /// period to the current Year and takes its entry point. It then pushes the dates into the
    /// parameters and points XsdPointEntryName at the schema. Year must have a value here.
    /// </summary>
    public object SelectedItem_ReportPeriod
    {
        get
        {
            return _selectedItem_ReportPeriod;
        }
        set
        {
            _selectedItem_ReportPeriod = value;
            ReportPeriod rp = null;
            if (_selectedItem_ReportPeriod is ReportPeriod)
            {
                rp = (ReportPeriod)_selectedItem_ReportPeriod;
            }

            if (rp != null)
            {
                // The handler is detached while the period is adjusted, so the changes made here
                // do not call back into Rp_PropertyChanged. It is attached again at the end.
                rp.PropertyChanged -= Rp_PropertyChanged;
                StartDate = rp.StartDatePackage;
                EndDate = rp.EndDatePackage;
                rp.ViewModel = this;
                // Bounds for the period's own date editors: from the first to the last day of
                // Year.
                rp.MinStartDate = new DateTime(Year.Value, 1, 1);
                rp.MaxEndDate = new DateTime(Year.Value, 12, 31);
                CurrentEntryPoint = rp.EntryPoint;
                SetStartEndParametersData();
                XsdPointEntryName = Path.Combine(_path.TaxonomyFolderPath, CurrentTaxonomInfo.Ver, CurrentEntryPoint.PathToXsd.TrimStart('/'));
                rp.PropertyChanged += Rp_PropertyChanged;
            }
            else
            {
                CurrentEntryPoint = null;
            }

            OnPropertyChanged("SelectedItem_ReportPeriod");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Follows date edits made inside a period of the tree. An edit in a period other than the
    /// selected one first selects it, which copies both dates. An edit in the selected period
    /// copies the changed date, and a start change also refreshes the end. In every case the
    /// parameter values are updated and the apply command is re-evaluated.
    /// </summary>
    private void Rp_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "StartDate")
        {
            ReportPeriod rp = null;
            if (sender is ReportPeriod)
            {
                rp = (ReportPeriod)sender;
            }

            if (rp != null)
            {
                if (!object.Equals(_selectedItem_ReportPeriod, rp))
                {
                    SelectedItem_ReportPeriod = rp;
                }
                else
                {
                    StartDate = rp.StartDatePackage;
                    EndDate = rp.EndDatePackage;
                }

                SetStartEndParametersData();
            }
        }

        if (e.PropertyName == "EndDate")
        {
            ReportPeriod rp2 = null;
            if (sender is ReportPeriod)
            {
                rp2 = (ReportPeriod)sender;
            }

            if (rp2 != null)
            {
                if (!object.Equals(_selectedItem_ReportPeriod, rp2))
                {
                    SelectedItem_ReportPeriod = rp2;
                }
                else
                {
                    EndDate = rp2.EndDatePackage;
                }

                SetStartEndParametersData();
            }
        }

        OnPropertyChanged("ApplyPackageNameCommandCanExecute");
        ApplyPackageNameCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Also raises IsEntryPointNotEmpty, which is derived from this value.
    /// </summary>
    public EntryPoint CurrentEntryPoint
    {
        get
        {
            return _currentEntryPoint;
        }
        set
        {
            _currentEntryPoint = value;
            OnPropertyChanged("CurrentEntryPoint");
            OnPropertyChanged("IsEntryPointNotEmpty");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    public ObservableCollection<EntryPoint> EntryPoints
    {
        get
        {
            return _entryPoints;
        }
        set
        {
            _entryPoints = value;
            OnPropertyChanged("EntryPoints");
        }
    }

    /// <summary>
    /// Also raises PackageFolderPath and the name error properties, because the path length rule in
    /// the indexer combines folder and name; PackageFolderPath raises PackageName for the same
    /// reason.
    /// </summary>
    public string PackageName
    {
        get
        {
            return _packageName;
        }
        set
        {
            _packageName = value;
            OnPropertyChanged("PackageName");
            OnPropertyChanged("PackageFolderPath");
            OnPropertyChanged("ErrorName");
            OnPropertyChanged("ErrorNameToolTip");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    public string Version
    {
        get
        {
            return _version;
        }
        set
        {
            _version = value;
            OnPropertyChanged("Version");
        }
    }

    public string PackageFolderPath
    {
        get
        {
            return _packageFolderPath;
        }
        set
        {
            _packageFolderPath = value;
            OnPropertyChanged("PackageFolderPath");
            OnPropertyChanged("PackageName");
            OnPropertyChanged("ErrorDirectory");
            OnPropertyChanged("ErrorDirectoryToolTip");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    public DateTime? StartDate
    {
        get
        {
            return _startDate;
        }
        set
        {
            _startDate = value;
            OnPropertyChanged("StartDate");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    public DateTime? EndDate
    {
        get
        {
            return _endDate;
        }
        set
        {
            _endDate = value;
            OnPropertyChanged("EndDate");
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
            ApplyPackageNameCommand.NotifyCanExecuteChanged();
        }
    }

    public ICommand SelectedPackagePathFolderCommand => _selectedPackagePathFolderCommand ?? (_selectedPackagePathFolderCommand = new AsyncRelayCommand(() => _uex.Invoke(SelectedPackagePathFolderCommandExecute)));

    /// <summary>
    /// Can run only with a name, folder, entry point, taxonomy version and both dates set, an
    /// OgrnValue of 13 or 15 characters, and no name, folder or year error. Reading ErrorName and
    /// ErrorDirectory goes through the indexer, which also rewrites
    /// ApplyPackageNameCommandCanExecute. The check digit itself is not tested here.
    /// </summary>
    public AsyncRelayCommand ApplyPackageNameCommand => _applyPackageNameCommand ?? (_applyPackageNameCommand = new AsyncRelayCommand(() => _uex.Invoke(ApplyPackageNameCommandExecute), () => !string.IsNullOrWhiteSpace(PackageName) && !string.IsNullOrWhiteSpace(PackageFolderPath) && CurrentEntryPoint != null && CurrentTaxonomInfo != null && StartDate.HasValue && EndDate.HasValue && !string.IsNullOrWhiteSpace(OgrnValue) && (OgrnValue.Length == 13 || OgrnValue.Length == 15) && string.IsNullOrEmpty(ErrorName) && string.IsNullOrEmpty(ErrorDirectory) && string.IsNullOrEmpty(ErrorYear)));

    /// <summary>
    /// Flag bound by the view. It is true when the indexer last found no errors, an entry point and
    /// a period are selected, both dates are set, and the selected period reports no errors. A
    /// selected item that is not a ReportPeriod passes the last test, because the null-conditional
    /// yields null, not true.
    /// </summary>
    public bool ApplyPackageNameCommandCanExecute
    {
        get
        {
            if (_applyPackageNameCommandCanExecute && CurrentEntryPoint != null && SelectedItem_ReportPeriod != null && StartDate.HasValue && EndDate.HasValue)
            {
                return (SelectedItem_ReportPeriod as ReportPeriod)?.HasErrors != true;
            }

            return false;
        }
        set
        {
            _applyPackageNameCommandCanExecute = value;
            OnPropertyChanged("ApplyPackageNameCommandCanExecute");
        }
    }

    public ICommand CancelPackageNameCommand => _cancelPackageNameCommand ?? (_cancelPackageNameCommand = new AsyncRelayCommand(CancelPackageNameCommandExecute));

    /// <summary>
    /// Lists each taxonomy version from TaxonomiesConfig that is loaded and complete, then selects
    /// a default. The default is the version with the latest StartDate among those without an
    /// EndDate, or the latest overall if every version has one. With A open-ended and B newer but
    /// ended, A is chosen. Selecting it triggers the CurrentTaxonomInfo setter and so the tree
    /// load.
    /// </summary>
    private void GetTaxonomyList()
    {
        TaxonomiesTaxonomyDescription[] taxonomyDescriptions = TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions;
        if (taxonomyDescriptions == null)
        {
            // An absent list is treated as empty, which leaves CurrentTaxonomInfo null.
            taxonomyDescriptions = new TaxonomiesTaxonomyDescription[0];
        }

        TaxomInfoList = new ObservableCollection<ItemListTaxomInfo>();
        TaxonomiesTaxonomyDescription[] array = taxonomyDescriptions;
        foreach (TaxonomiesTaxonomyDescription taxDesc in array)
        {
            if (TaxonomiesConfig.Instance.TaxonomyIsLoaded(taxDesc) && taxDesc.Complete)
            {
                ItemListTaxomInfo taxomInfo = new ItemListTaxomInfo
                {
                    Comment = taxDesc.Comments,
                    EndDate = taxDesc.DateEnd,
                    StartDate = taxDesc.DateBegin,
                    Ver = taxDesc.Version.ToString(),
                    LoadArhiv = false,
                    Delivered = false
                };
                TaxomInfoList.Add(taxomInfo);
            }
        }

        ItemListTaxomInfo firstOrDefault = TaxomInfoList.OrderByDescending((ItemListTaxomInfo x) => x.StartDate).FirstOrDefault((ItemListTaxomInfo x) => !x.EndDate.HasValue);
        if (firstOrDefault == null)
        {
            CurrentTaxonomInfo = TaxomInfoList.OrderByDescending((ItemListTaxomInfo x) => x.StartDate).FirstOrDefault();
        }
        else
        {
            CurrentTaxonomInfo = firstOrDefault;
        }
    }

    /// <summary>
    /// Reads META-INF/entry_point.xml of the selected version through ZipStreamExt and deserializes
    /// it as a set of entry points; the streams are disposed when the method ends. An existing
    /// CurrentEntryPoint gets its schema path rebuilt under the new version.
    /// </summary>
    private void GetEntryPointList()
    {
        if (CurrentTaxonomInfo != null)
        {
            string pathEntryPointFromZip = Path.Combine(_path.GetPathToTaxonomy(CurrentTaxonomInfo.Ver), "META-INF/entry_point.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(HashSet<EntryPoint>));
            using ZipStreamExt zse = new ZipStreamExt();
            using Stream stream = zse.Open(pathEntryPointFromZip);
            using StreamReader reader = new StreamReader(stream);
            XmlReader xmlReader = XmlReader.Create(reader);
            // Throws if the file is absent or not the expected XML; the CurrentTaxonomInfo setter
            // does not catch it.
            HashSet<EntryPoint> entryPointXml = (HashSet<EntryPoint>)serializer.Deserialize(xmlReader);
            EntryPoints = new ObservableCollection<EntryPoint>(entryPointXml);
            if (CurrentEntryPoint != null)
            {
                XsdPointEntryName = Path.Combine(_path.TaxonomyFolderPath, CurrentTaxonomInfo.Ver, CurrentEntryPoint.PathToXsd.TrimStart('/'));
            }
        }
        else
        {
            EntryPoints = new ObservableCollection<EntryPoint>();
            CurrentEntryPoint = null;
        }
    }

    /// <summary>
    /// Validates the folder, checks the target for existing files, and builds or updates the
    /// PackageModel with periods, names and entry point, then saves the settings. In a busy state
    /// it then loads the taxonomy and saves a new package, or moves or renames an existing one and
    /// applies the parameter edits. The dialog closes with true once this finishes without an
    /// exception; any return before the busy section leaves it open.
    /// </summary>
    private async Task ApplyPackageNameCommandExecute()
    {
        // Set whenever the main or additional period of an existing package changes; it later
        // causes the package periods to be rebuilt from the instance.
        bool packagePeriodsChanged = false;
        if (string.IsNullOrWhiteSpace(XsdPointEntryName))
        {
            return;
        }

        // ValidateFolder creates absent folders; the existence check that follows guards against a
        // path that still is not a folder.
        if (await ValidateFolder())
        {
            try
            {
                if (!Directory.Exists(PackageFolderPath))
                {
                    throw new Exception();
                }
            }
            catch
            {
                await SingletonDialogService.ShowError("Некорректный формат пути к папке хранения.");
                return;
            }

            // Only relevant when the folder changes. Moving an existing pkg-format package needs
            // an empty target. A new package, or another format, only conflicts with a file of the
            // same name, which the user may agree to delete.
            if (_oldDir != PackageFolderPath)
            {
                if (!IsNew && _pkg.PackageFormat == PackageFormatEnum.pkg)
                {
                    if (Directory.GetFiles(PackageFolderPath).Length != 0)
                    {
                        await SingletonDialogService.ShowError("Директория " + PackageFolderPath + " уже содержит файлы. Выберите пустую директорию для перемещения пакета.");
                        return;
                    }
                }
                else
                {
                    // Name Report1 with format pkg gives Report1.pkg.
                    string packageFileName = PackageName + "." + _pkg.PackageFormat;
                    if (File.Exists(Path.Combine(PackageFolderPath, packageFileName)))
                    {
                        if (!(await SingletonDialogService.AskUser("Директория уже содержит файл " + packageFileName + ". Перезаписать файл?")))
                        {
                            return;
                        }

                        File.Delete(Path.Combine(PackageFolderPath, packageFileName));
                    }
                }
            }

            // Building the period from StartDate.Value and EndDate.Value relies on the can-execute
            // rule that both are set.
            ContextPeriod currentPeriod = new ContextPeriod(StartDate.Value, EndDate.Value);
            PackageModel package;
            if (IsNew)
            {
                package = new PackageModel(OgrnValue, PackageName, PackageFolderPath, currentPeriod, null, OpenModeEnum.package);
                package.EndPeriod = EndDate.Value;
            }
            else
            {
                package = _data.Package;
                // Only a real change of period is applied. Entries among the other periods equal
                // to the new current period are deleted, so the same period is not held twice.
                if (!package.CurrentContextPeriod.Equals(currentPeriod))
                {
                    package.CurrentContextPeriod = currentPeriod;
                    package.EndPeriod = EndDate.Value;
                    List<ContextPeriod> sameContextPeriods = package.ContextPeriodsManager.OthersPeriods.Where((ContextPeriod p) => p.Equals(currentPeriod)).ToList();
                    if (sameContextPeriods.Any())
                    {
                        foreach (ContextPeriod otherContextPeriod in sameContextPeriods)
                        {
                            package.ContextPeriodsManager.DeleteOtherContextPeriod(otherContextPeriod);
                        }
                    }

                    packagePeriodsChanged = true;
                }
            }

            // Quarterly and monthly packages whose start month is 2 to 11 also need a period from
            // January 1 of that year to the end date. A start in month 4 with an end in month 6
            // adds a period from month 1 to month 6. A start in January or December drops the
            // extra period. Yearly packages never keep it; other period types leave it as it was.
            if (CurrentEntryPoint.ReportPeriodType == "q" || CurrentEntryPoint.ReportPeriodType == "m")
            {
                if (StartDate.Value.Month > 1 && StartDate.Value.Month < 12)
                {
                    package.IsAdditionalPeriodNeeded = true;
                    ContextPeriod cap = new ContextPeriod
                    {
                        StartDate = new DateTime(StartDate.Value.Year, 1, 1),
                        EndDate = EndDate.Value
                    };
                    // A new or changed additional period counts as a period change. When it
                    // changes, duplicates of it among the other periods are deleted, as for the
                    // main period.
                    if (package.CurrentAdditionalContextPeriod == null)
                    {
                        package.CurrentAdditionalContextPeriod = cap;
                        packagePeriodsChanged = true;
                    }
                    else if (!package.CurrentAdditionalContextPeriod.Equals(cap))
                    {
                        package.CurrentAdditionalContextPeriod = cap;
                        List<ContextPeriod> sameContextPeriods2 = package.ContextPeriodsManager.OthersPeriods.Where((ContextPeriod p) => p.Equals(cap)).ToList();
                        if (sameContextPeriods2.Any())
                        {
                            foreach (ContextPeriod otherContextPeriod2 in sameContextPeriods2)
                            {
                                package.ContextPeriodsManager.DeleteOtherContextPeriod(otherContextPeriod2);
                            }
                        }

                        packagePeriodsChanged = true;
                    }
                }
                else
                {
                    package.IsAdditionalPeriodNeeded = false;
                    if (package.CurrentAdditionalContextPeriod != null)
                    {
                        packagePeriodsChanged = true;
                    }

                    package.CurrentAdditionalContextPeriod = null;
                }
            }
            else if (CurrentEntryPoint.ReportPeriodType == "y")
            {
                package.IsAdditionalPeriodNeeded = false;
                if (package.CurrentAdditionalContextPeriod != null)
                {
                    packagePeriodsChanged = true;
                }

                package.CurrentAdditionalContextPeriod = null;
            }

            package.Name = PackageName;
            package.XsdPointEntryName = XsdPointEntryName.Substring(_path.TaxonomyFolderPath.Length - "Taxonomies".Length - 1).Replace(".zip", "");
            package.OgrnValue = OgrnValue;
            package.Version = CurrentTaxonomInfo.Ver;
            package.EntryPoint = CurrentEntryPoint;
            package.PathForPackage = PackageFolderPath;
            // The remembered file path joins folder, name and format; Init and the folder picker
            // later use its directory part as the default folder. OgrnValue is kept in the
            // settings only when IsSaveOGRN is on, and cleared otherwise.
            _pkg.Settings.LastFolderPacketPath = Path.Combine(PackageFolderPath, PackageName + "." + _pkg.PackageFormat);
            _pkg.Settings.IsSaveOGRN = IsSaveOGRN;
            if (IsSaveOGRN)
            {
                _pkg.Settings.OgrnValue = OgrnValue;
            }
            else
            {
                _pkg.Settings.OgrnValue = "";
            }

            _config.Save();
            // An existing instance is pointed at the new entry point schema and gets an entity
            // built from the new OgrnValue, so both follow the edited values.
            if (package.XBRLInstance != null)
            {
                string text = "http:/" + package.EntryPoint?.PathToXsd.Replace("\\", "/");
                package.XBRLInstance.SchemaReference = new SchemaReference("simple", text);
                package.XBRLInstance.Entity = PackageModel.GetNewEntity(package.OgrnValue);
            }

            // While IsBusy is true, OnClosing cancels any attempt to close the window.
            IsBusy = true;
            BusyContent = "Сохранение изменений";
            try
            {
                // The package becomes current before the taxonomy load, because the instance
                // creator below reads _data.Package.XBRLInstance.
                _data.Package = package;
                if (IsNew)
                {
                    // A new package loads its taxonomy and entry point here. Only then does it get
                    // an AspectTupleInstanceCreator built over the loaded taxonomy and its
                    // instance.
                    string taxonomyPath = _path.GetPathToTaxonomy(package.Version);
                    string pathEP = _path.GetPathToEp(package.Version, package.XsdPointEntryName);
                    await _data.LoadTaxonomyInformationProvider(taxonomyPath, pathEP);
                    _data.Package.AspectTupleInstanceCreator = new AspectTupleInstanceCreator(_data.TaxonomyInfo.Taxonomy, _data.Package.XBRLInstance);
                }

                if (!IsNew)
                {
                    // When both folder and name changed, only MovePackageFiles is called; a name
                    // change alone goes to RenamePackage.
                    if (_oldDir != PackageFolderPath)
                    {
                        _pkg.MovePackageFiles(_oldDir, PackageFolderPath);
                    }
                    else if (_oldPackageName != PackageName)
                    {
                        _pkg.RenamePackage(_oldPackageName, PackageName);
                    }

                    WeakReferenceMessenger.Default.Send(new PackageModifiedMessage());
                    // ApplyChanges runs on a thread-pool task, and it writes the edited parameters
                    // into the package taxonomy.
                    await Task.Run(() => ApplyChanges());
                }

                if (IsNew)
                {
                    _pkg.SavePackage(saveInstance: true);
                }

                // Periods are rebuilt from the instance and the period tree notified only for an
                // edited package whose main or additional period changed.
                if (!IsNew && packagePeriodsChanged)
                {
                    _pkg.SetPeriodsByInstance();
                    WeakReferenceMessenger.Default.Send(new TreePeriodChangedMessage());
                }
            }
            finally
            {
                IsBusy = false;
                BusyContent = "";
            }

            CloseDialog(true);
        }
    }


    /// <summary>
    /// Returns true when the folder exists or could be created. An absent path is split on the
    /// directory separator. Its first part plus a separator must already exist as a root, and each
    /// later level is created in turn. So D:\Reports\Q1 needs D:\ and creates D:\Reports, then
    /// D:\Reports\Q1. Any exception shows an error and gives false.
    /// </summary>
    private async Task<bool> ValidateFolder()
    {
        bool isFolderValid = true;
        if (!Directory.Exists(PackageFolderPath))
        {
            try
            {
                string[] subfolders = PackageFolderPath.Split(Path.DirectorySeparatorChar);
                string curDir = subfolders[0] + Path.DirectorySeparatorChar;
                if (!Directory.Exists(curDir))
                {
                    throw new Exception();
                }

                for (int i = 1; i < subfolders.Length; i++)
                {
                    curDir = Path.Combine(curDir, subfolders[i]);
                    if (!Directory.Exists(curDir))
                    {
                        Directory.CreateDirectory(curDir);
                    }
                }
            }
            catch
            {
                await SingletonDialogService.ShowError($"Недопустимый путь размещения пакета [{PackageFolderPath}]");
                isFolderValid = false;
            }
        }

        return isFolderValid;
    }

    /// <summary>
    /// Starts the folder picker in the current folder, or else in the directory of the last package
    /// file from the configuration; errors reading that value are ignored. A cancelled picker
    /// returns an empty result and leaves PackageFolderPath unchanged.
    /// </summary>
    private async Task SelectedPackagePathFolderCommandExecute()
    {
        string initFolderPath = PackageFolderPath;
        try
        {
            if (string.IsNullOrEmpty(initFolderPath))
            {
                string lookForPackPath = _config.GetConfigurationValue<string>("LastFolderPacketPath");
                if (!string.IsNullOrEmpty(lookForPackPath))
                {
                    initFolderPath = Path.GetDirectoryName(lookForPackPath);
                }
            }
        }
#pragma warning disable ERP022 // Unobserved exception in a generic exception handler
        catch
        {
            // ignored
        }
#pragma warning restore ERP022 // Unobserved exception in a generic exception handler

        string P_Path = await SingletonDialogService.FolderOpen(initFolderPath);
        if (!string.IsNullOrEmpty(P_Path))
        {
            PackageFolderPath = P_Path;
        }
    }

    /// <summary>
    /// Closes with a false result; a failure while closing is logged and not rethrown.
    /// </summary>
    private async Task CancelPackageNameCommandExecute()
    {
        try
        {
            CloseDialog(false);
        }
        catch (Exception ex3)
        {
            _logger.Error("CancelPackageNameCommandExecute", ex3);
        }
    }

    /// <summary>
    /// While true, RecalcValues recalculates dependent parameters without asking. The || there
    /// skips the await, so the method runs to its end without yielding.
    /// </summary>
    private bool forceRecalcParameters;

    /// <summary>
    /// Pushes the package dates into the refPeriodEnd and refPeriodStart parameters in View, for an
    /// existing package only. A value is written only when it differs, so an unchanged date is not
    /// rewritten.
    /// </summary>
    private void SetStartEndParametersData()
    {
        if (_isNew)
        {
            return;
        }

        // The init flag is set by Init and cleared at the end of this method. So the first call
        // after Init, made while the editing state is being restored, does not push the package
        // dates into the parameters. Later user changes always do.
        if (!init)
        {
            forceRecalcParameters = true;
            if (EndDate.HasValue)
            {
                // Parameters are looked up in View by name; an absent one, or one of another type,
                // is skipped.
                if (View.FirstOrDefault((IParameterValue p) => p.Name == "refPeriodEnd") is ParameterDateValue pdf)
                {
                    DateTime value = EndDate.Value;
                    if (!pdf.Value.HasValue || value != pdf.Value.GetValueOrDefault())
                    {
                        pdf.Value = value;
                    }
                }
            }

            if (StartDate.HasValue)
            {
                if (View.FirstOrDefault((IParameterValue p) => p.Name == "refPeriodStart") is ParameterDateValue psd)
                {
                    // refPeriodStart holds the day before the period start, except for type r,
                    // where it holds the start itself: a start on April 1 gives March 31.
                    // ApplyChanges adds the day back.
                    DateTime value = StartDate.Value.AddDays(-1.0);
                    if (_data.Package.EntryPoint.ReportPeriodType == "r")
                    {
                        value = StartDate.Value;
                    }

                    if (!psd.Value.HasValue || value != psd.Value.GetValueOrDefault())
                    {
                        psd.Value = value;
                    }
                }
            }

            forceRecalcParameters = false;
        }

        init = false;
    }

    /// <summary>
    /// Returns an empty string when the check digit matches, and a message otherwise. For 13
    /// characters, the first 12 digits are taken modulo 11 and the last digit of the remainder must
    /// equal the 13th character. For 15 characters, the first 14 are taken modulo 13 and compared
    /// with the 15th. With 100000000000 as the first 12 digits the remainder is 10, so the 13th
    /// character must be 0. Non-digit input makes Convert throw, and the message then includes the
    /// exception text.
    /// </summary>
    private string TestOgrnValue()
    {
        try
        {
            if (OgrnValue.Length == 13)
            {
                long rez = Convert.ToInt64(OgrnValue.Substring(0, 12)) % 11;
                if (rez.ToString().Substring(rez.ToString().Length - 1) != OgrnValue.Substring(12))
                {
                    return "Ошибка проверки ОГРН на последний разряд";
                }
            }

            if (OgrnValue.Length == 15)
            {
                long rez2 = Convert.ToInt64(OgrnValue.Substring(0, 14)) % 13;
                if (rez2.ToString().Substring(rez2.ToString().Length - 1) != OgrnValue.Substring(14))
                {
                    return "Ошибка проверки ОГРН на последний разряд";
                }
            }
        }
        catch (Exception ex)
        {
            return "Ошибка проверки Ogrn\n" + ex.ToString();
        }

        return "";
    }

    /// <summary>
    /// Per-property validation used by the binding and by ErrorName, ErrorDirectory and ErrorYear.
    /// columnName is the property name, and names without a rule give an empty string. Every call
    /// except the one for ApplyPackageNameCommandCanExecute also sets that flag to !HasErrors, so
    /// reading any error refreshes it. The exception stops the flag's own validation from setting
    /// it again.
    /// </summary>
    public override string this[string columnName]
    {
        get
        {
            string result = string.Empty;
            if (columnName == "PackageName")
            {
                if (string.IsNullOrWhiteSpace(PackageName))
                {
                    result = "Название пакета не должно быть пустым.";
                }
                else
                {
                    try
                    {
                        foreach (string item in prohibitedSigns)
                        {
                            if (PackageName.Contains(item))
                            {
                                result = "Название пакета содержит недопустимые символы: " + item;
                                break;
                            }
                        }

                        // The length rule pads the name with 13 extra characters before the
                        // extension and rejects a full path of 248 characters or more. A
                        // 200-character folder, a separator, a 30-character name, the padding and
                        // .pkg total 248, which fails. A PathTooLongException thrown by
                        // GetFullPath itself lands in the same catch.
                        if (string.IsNullOrEmpty(result) && !string.IsNullOrWhiteSpace(PackageFolderPath) && !string.IsNullOrWhiteSpace(PackageName) && Path.GetFullPath(Path.Combine(PackageFolderPath, PackageName + "0123456789012." + _pkg.PackageFormat)).Length >= 248)
                        {
                            throw new PathTooLongException();
                        }
                    }
                    catch (PathTooLongException)
                    {
                        result = $"Полный путь к файлу (Путь к директории хранения, Название пакета и расширение файла .{_pkg.PackageFormat} ) должен быть не более 248 символов";
                    }
                }
            }
            else if (columnName == "PackageFolderPath")
            {
                if (string.IsNullOrWhiteSpace(PackageFolderPath))
                {
                    result = "Должен быть указан путь к директории хранения.";
                }
                else
                {
                    try
                    {
                        foreach (string item2 in prohibitedSignsForDirectoryPath)
                        {
                            if (PackageFolderPath.Contains(item2))
                            {
                                result = "Путь к директории хранения пакета содержит недопустимые символы: " + item2;
                                break;
                            }
                        }

                        // Same length rule as for the name, so the folder field also shows the
                        // error when the combined path is too long.
                        if (string.IsNullOrEmpty(result) && !string.IsNullOrWhiteSpace(PackageFolderPath) && !string.IsNullOrWhiteSpace(PackageName) && Path.GetFullPath(Path.Combine(PackageFolderPath, PackageName + "0123456789012." + _pkg.PackageFormat)).Length >= 248)
                        {
                            throw new PathTooLongException();
                        }
                    }
                    catch (PathTooLongException)
                    {
                        result = $"Полный путь к файлу (Путь к директории хранения, Название пакета и расширение файла .{_pkg.PackageFormat} ) должен быть не более 248 символов";
                    }
                }
            }
            else if (columnName == "XsdPointEntryName")
            {
                if (string.IsNullOrWhiteSpace(XsdPointEntryName))
                {
                    result = "Должен быть указан путь точки входа.";
                }
            }
            else if (columnName == "CurrentEntryPoint")
            {
                if (CurrentEntryPoint == null)
                {
                    result = "Должна быть выбрана точка входа";
                }
            }
            else if (columnName == "CurrentTaxonomInfo")
            {
                if (CurrentTaxonomInfo == null)
                {
                    result = "Должна быть выбрана версия таксономии.";
                }
            }
            else if (columnName == "OgrnValue" || columnName == "OgrnValueMasked")
            {
                // OgrnValue and the masked field share one rule: null first, then a length other
                // than 13 or 15, then the check digit from TestOgrnValue.
                string mes = "";
                if (OgrnValue == null)
                {
                    result = "Должно быть выбрано ОГРН.";
                }
                else if (OgrnValue.Length != 13 && OgrnValue.Length != 15)
                {
                    result = "Поле ОГРН должно быть 13 или 15.";
                }
                else if ((mes = TestOgrnValue()) != "")
                {
                    result = mes;
                }
            }
            else if (columnName == "StartDate")
            {
                if (!StartDate.HasValue)
                {
                    result = "Дата начала периода должна быть заполнена.";
                }
            }
            else if (columnName == "EndDate" && !EndDate.HasValue)
            {
                result = "Дата окончания периода должна быть заполнена.";
            }

            if (columnName != "ApplyPackageNameCommandCanExecute")
            {
                ApplyPackageNameCommandCanExecute = !HasErrors;
            }

            return result;
        }
    }

    /// <summary>
    /// Shows the error when there is one, and otherwise the full name.
    /// </summary>
    public string ErrorNameToolTip
    {
        get
        {
            string error = ErrorName;
            if (string.IsNullOrEmpty(error))
            {
                return PackageName;
            }

            return error;
        }
    }

    public string ErrorDirectoryToolTip
    {
        get
        {
            string error = ErrorDirectory;
            if (string.IsNullOrEmpty(error))
            {
                return PackageFolderPath;
            }

            return error;
        }
    }

    public string ErrorName => this["PackageName"];

    public string ErrorDirectory => this["PackageFolderPath"];

    /// <summary>
    /// The indexer has no rule for Year, so this is always empty, and ErrorYearToolTip shows the
    /// year or a prompt to enter one.
    /// </summary>
    public string ErrorYear => this["Year"];

    public string ErrorYearToolTip
    {
        get
        {
            string error = ErrorYear;
            if (string.IsNullOrEmpty(error))
            {
                if (Year.HasValue)
                {
                    return Year.Value.ToString();
                }

                return "Введите год";
            }

            return error;
        }
    }

    public ObservableCollection<NFOType> ItemsNFOTypes
    {
        get
        {
            return _itemsNFOTypes;
        }
        set
        {
            _itemsNFOTypes = value;
            OnPropertyChanged("ItemsNFOTypes");
        }
    }

    public ObservableCollection<ReportType> ItemsReportTypes
    {
        get
        {
            return _itemsReportTypes;
        }
        set
        {
            _itemsReportTypes = value;
            OnPropertyChanged("ItemsReportTypes");
        }
    }

    internal ObservableCollection<ReportPeriodType> ItemsReportPeriodTypes
    {
        get
        {
            return _itemsReportPeriodTypes;
        }
        set
        {
            _itemsReportPeriodTypes = value;
            OnPropertyChanged("ItemsReportPeriodTypes");
        }
    }

    public bool IsNew
    {
        get
        {
            return _isNew;
        }
        set
        {
            _isNew = value;
        }
    }

    public bool TaxomInfoListIsEnabled
    {
        get
        {
            return _taxomInfoListIsEnabled;
        }
        set
        {
            _taxomInfoListIsEnabled = value;
            OnPropertyChanged("TaxomInfoListIsEnabled");
        }
    }

    public bool IsSaveOGRN
    {
        get
        {
            return isSaveOGRN;
        }
        set
        {
            isSaveOGRN = value;
            OnPropertyChanged("IsSaveOGRN");
        }
    }

    /// <summary>
    /// Exposes OnPropertyChanged so code holding this view model can raise its notifications.
    /// </summary>
    public void OnPropertyChangedExt(string propertyName)
    {
        OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Runs Init every time the view loads, so the form is rebuilt from _data.Package each time.
    /// </summary>
    public override void OnLoaded()
    {
        Init();
    }

    /// <summary>
    /// Keeps the dialog open while a save is in progress.
    /// </summary>
    public void OnClosing(CancelEventArgs e)
    {
        e.Cancel = IsBusy;
    }

    public Task OnClosingAsync(CancelEventArgs e)
    {
        return Task.CompletedTask;
    }

    private Graph _dependencyGraph;

    /// <summary>
    /// Built on first use. The field is assigned before FillDependencyGraph runs, so that method's
    /// own reads of DependencyGraph return this instance instead of building another.
    /// </summary>
    private Graph DependencyGraph
    {
        get
        {
            if (_dependencyGraph == null)
            {
                _dependencyGraph = new Graph();
                FillDependencyGraph();
            }

            return _dependencyGraph;
        }
    }

    private XBRLConvetrerInformationProviderCtx? _calcParamsInformationProvider;

    /// <summary>
    /// Created on first use as a calculation context over the taxonomy with its own
    /// XBRLConverterContext. Parameter values are set and read through it rather than through
    /// _data.TaxonomyInfo, which must already be loaded at first use.
    /// </summary>
    private XBRLConvetrerInformationProviderCtx CalcParamsInformationProvider => _calcParamsInformationProvider ?? (_calcParamsInformationProvider = new XBRLConvetrerInformationProviderCtx(_data.TaxonomyInfo.Taxonomy, new XBRLConverterContext()));

    /// <summary>
    /// Clears View and copies each parameter value of the package taxonomy into the calculation
    /// context, matching parameters by full name; parameters not found there are skipped.
    /// RefreshParametersView must run afterwards to rebuild View.
    /// </summary>
    public void InitParameters()
    {
        _view = null;
        foreach (XbrlTaxonomyNet.Parameter param in _data.TaxonomyInfo.Taxonomy.Parameters)
        {
            XbrlTaxonomyNet.Parameter cp = CalcParamsInformationProvider.Taxonomy.Parameters.Where((XbrlTaxonomyNet.Parameter p) => p.Name.Equals(param.Name)).FirstOrDefault();
            if (cp != null)
            {
                cp.SetValue(param.GetValue(_data.TaxonomyInfo), CalcParamsInformationProvider);
            }
        }
    }

    /// <summary>
    /// Adds one vertex per parameter, named by its local name. Then, for each parameter, it adds an
    /// edge to every variable referenced in its Select expression, also by local name.
    /// </summary>
    private void FillDependencyGraph()
    {
        foreach (XbrlTaxonomyNet.Parameter param in _data.TaxonomyInfo.Taxonomy.Parameters)
        {
            Vertex vertex = new Vertex(param.Name.Name);
            DependencyGraph.addVertex(vertex);
        }

        foreach (XbrlTaxonomyNet.Parameter param2 in _data.TaxonomyInfo.Taxonomy.Parameters)
        {
            string paramName = param2.Name.Name;
            if (!(DependencyGraph.VertexCollect.Where((Vertex v) => v.name.Equals(paramName)).FirstOrDefault() is Vertex vert))
            {
                continue;
            }

            foreach (string variable in Utility.GetVaribles(param2.Select))
            {
                string localName = variable.GetLocalName();
                DependencyGraph.addEdge(vert.name, localName);
            }
        }
    }

    private bool _isRecalcValuesInProgress;

    /// <summary>
    /// Handles an edit of a parameter shown in View. It sets the new value in the calculation
    /// context, finds the parameters reached from it in the dependency graph, and asks the user to
    /// recalculate them unless forceRecalcParameters is set. It then clears them and, when the
    /// edited value is not empty, evaluates each one again and writes the result into View.
    /// </summary>
    public async void RecalcValues(ParameterDateValue param)
    {
        // While this flag is set, any call returns at once; it is raised around the writes into
        // View below.
        if (_isRecalcValuesInProgress)
        {
            return;
        }

        string paramName = param.Name;
        XbrlTaxonomyNet.Parameter cp = CalcParamsInformationProvider.Taxonomy.Parameters.Where((XbrlTaxonomyNet.Parameter p) => p.Name.Name.Equals(paramName)).FirstOrDefault();
        if (cp == null)
        {
            return;
        }

        if (param.Value.HasValue)
        {
            cp.SetValue(new XPath2Value(param.Value.Value), CalcParamsInformationProvider);
        }
        else
        {
            cp.ClearValue(CalcParamsInformationProvider);
        }

        Vertex vert = DependencyGraph.VertexCollect.Where((Vertex v) => v.name.Equals(paramName)).FirstOrDefault();
        // The first entry of the BFS result is dropped and the rest are treated as dependents; if
        // none remain there is nothing to recalculate.
        LinkedList<Vertex> resolved = DependencyGraph.BFS(vert);
        resolved.RemoveFirst();
        if (resolved.Count <= 0)
        {
            return;
        }

        // Builds a list like ", a, b" and trims the leading comma, so the question lists the names
        // separated by commas.
        string rd = "";
        foreach (Vertex v2 in resolved)
        {
            rd = rd + ", " + v2.name;
        }

        bool dialogRes = forceRecalcParameters || (await SingletonDialogService.AskUser("Пересчитать значения зависимых параметров:" + rd.TrimStart(',') + "?"));

        if (!dialogRes)
        {
            return;
        }

        _isRecalcValuesInProgress = true;
        // The first pass clears each dependent in the calculation context and, where it is shown,
        // in View.
        foreach (XbrlTaxonomyNet.Parameter cpm in CalcParamsInformationProvider.Taxonomy.Parameters)
        {
            if (!resolved.Any((Vertex p) => p.name.Equals(cpm.Name.Name)))
            {
                continue;
            }

            cpm.ClearValue(CalcParamsInformationProvider);
            IParameterValue pm = View.FirstOrDefault((IParameterValue p) => p.Name.Equals(cpm.Name.Name));
            if (pm != null)
            {
                if (pm is ParameterDateValue pd)
                {
                    pd.Value = null;
                }
                else if (pm is ParameterStringValue ps)
                {
                    ps.Value = null;
                }
            }
        }

        _isRecalcValuesInProgress = false;
        // An emptied parameter stops here, leaving its dependents cleared.
        if (!param.Value.HasValue)
        {
            return;
        }

        // Raised again for the evaluation pass and released in finally, even if an evaluation
        // throws outside the inner catch.
        _isRecalcValuesInProgress = true;
        try
        {
            // The second pass evaluates each shown dependent other than the edited parameter. A
            // failed evaluation gives an empty string, which leaves a date null and a string
            // empty.
            foreach (IParameterValue vpm in View)
            {
                if (param.Name.Equals(vpm.Name) || !resolved.Any((Vertex p) => p.name.Equals(vpm.Name)))
                {
                    continue;
                }

                XbrlTaxonomyNet.Parameter p2 = CalcParamsInformationProvider.Taxonomy.Parameters.Where((XbrlTaxonomyNet.Parameter p) => p.Name.Name.Equals(vpm.Name)).FirstOrDefault();
                if (p2 == null)
                {
                    continue;
                }

                string val = string.Empty;
                try
                {
                    val = p2.GetValue(CalcParamsInformationProvider).GetResult<string>();
                }
#pragma warning disable ERP022 // Unobserved exception in a generic exception handler
                catch
                {
                    // ignored
                }
#pragma warning restore ERP022 // Unobserved exception in a generic exception handler

                if (vpm is ParameterDateValue parameterDateValue)
                {
                    // Dates are parsed with DateTime.TryParse under the current culture.
                    if (DateTime.TryParse(val, out var r))
                    {
                        parameterDateValue.Value = r;
                    }
                    else
                    {
                        parameterDateValue.Value = null;
                    }
                }
                else if (vpm is ParameterStringValue parameterStringValue)
                {
                    parameterStringValue.Value = val;
                }
            }
        }
        finally
        {
            _isRecalcValuesInProgress = false;
        }
    }

    private bool _isBusy;

    public bool IsBusy
    {
        get
        {
            return _isBusy;
        }
        set
        {
            _isBusy = value;
            OnPropertyChanged("IsBusy");
        }
    }

    private string _busyContent = string.Empty;

    public string BusyContent
    {
        get
        {
            return _busyContent;
        }
        set
        {
            _busyContent = value;
            OnPropertyChanged("BusyContent");
        }
    }

    /// <summary>
    /// When set, ApplyChanges moves existing data to the changed period before writing the
    /// parameters.
    /// </summary>
    private bool _moveData;

    public bool MoveData
    {
        get
        {
            return _moveData;
        }
        set
        {
            _moveData = value;
            OnPropertyChanged("MoveData");
        }
    }

    /// <summary>
    /// Builds View from the calculation context's parameters, evaluating each against
    /// _data.TaxonomyInfo. A value that parses as a date becomes a date entry. Otherwise, a
    /// parameter named with a local prefix and an address suffix becomes a URL-decoded string
    /// entry, and all others are left out. The ordering key 100 puts the address entries after the
    /// rest, and OrderBy keeps the original order within each group.
    /// </summary>
    private void RefreshParametersView()
    {
        ObservableCollection<IParameterValue> paramList = new ObservableCollection<IParameterValue>();
        foreach (XbrlTaxonomyNet.Parameter p in from p in CalcParamsInformationProvider.Taxonomy.Parameters
                                                orderby p.Name.Name.StartsWith("local") && p.Name.Name.EndsWith("address") ? 100 : 0
                                                select p)
        {
            string val = string.Empty;
            try
            {
                val = p.GetValue(_data.TaxonomyInfo).GetResult<string>();
            }
#pragma warning disable ERP022 // Unobserved exception in a generic exception handler
            catch
            {
                // ignored
            }
#pragma warning restore ERP022 // Unobserved exception in a generic exception handler

            if (DateTime.TryParse(val, out var r))
            {
                ParameterDateValue pm = new ParameterDateValue
                {
                    Name = p.Name.Name,
                    Value = r,
                    Required = p.Required,
                    Recalc = this
                };
                paramList.Add(pm);
            }
            else if (p.Name.Name.StartsWith("local") && p.Name.Name.EndsWith("address"))
            {
                // Stored values are URL-encoded; ApplyChanges encodes them again before writing
                // back.
                string sv2 = HttpUtility.UrlDecode(val);

                ParameterStringValue pm2 = new ParameterStringValue
                {
                    Name = p.Name.Name,
                    Value = sv2,
                    Required = p.Required,
                    Recalc = this
                };
                paramList.Add(pm2);
            }
        }

        View = paramList;
    }

    private ObservableCollection<IParameterValue> _view;

    public ObservableCollection<IParameterValue> View
    {
        get
        {
            return _view;
        }
        set
        {
            _view = value;
            OnPropertyChanged("View");
        }
    }

    /// <summary>
    /// Set false at the start of ApplyChanges and true only when it runs to the end.
    /// </summary>
    private bool changesApplied;

    /// <summary>
    /// Applies the parameter edits of an existing package. It reads the new period bounds from
    /// refPeriodStart and refPeriodEnd, optionally moves data to the new period, and writes every
    /// View value back into the package taxonomy. It then updates the current context period,
    /// stores the date and address parameters in the package and marks it changed.
    /// </summary>
    private async Task ApplyChanges()
    {
        changesApplied = false;
        bool startEndPeriodChanged = false;
        DateTime? newStartDate = null;
        DateTime? newEndDate = null;
        foreach (ParameterDateValue pm in from p in View
                                          where p is ParameterDateValue && (p.Name == "refPeriodEnd" || p.Name == "refPeriodStart")
                                          select p as ParameterDateValue)
        {
            if (pm.Name == "refPeriodEnd")
            {
                newEndDate = pm.Value;
                startEndPeriodChanged = startEndPeriodChanged || pm.IsChanged;
            }

            if (!(pm.Name == "refPeriodStart") || !pm.Value.HasValue)
            {
                continue;
            }

            // Reverses SetStartEndParametersData: for types other than r, one day is added to the
            // stored day before the start, so March 31 gives April 1.
            if (_data.Package.EntryPoint.ReportPeriodType == "r")
            {
                newStartDate = pm.Value.Value;
            }
            else
            {
                DateTime? value = pm.Value;
                newStartDate = value.Value.AddDays(1.0);
            }

            startEndPeriodChanged = startEndPeriodChanged || pm.IsChanged;
        }

        if (startEndPeriodChanged && !(await CheckStartEndDates(newStartDate, newEndDate)))
        {
            return;
        }

        // True when any date parameter reports IsChanged; it decides both the data move and the
        // tree notifications at the end.
        bool anyPeriodChanged = View.Where((IParameterValue p) => p is ParameterDateValue && p.IsChanged).Any();
        // Holds all of View, changed or not, so every shown parameter is written back below.
        ObservableCollection<IParameterValue> changedParams = View;
        List<ParameterDateValue> changedDateParams = (from p in changedParams
                                                      where p is ParameterDateValue
                                                      select p as ParameterDateValue).ToList();
        // Data is moved only when MoveData is on and a date parameter changed, and the end date
        // must first pass CheckDateWhenMovePeriodes. A failed move is logged and shown, and the
        // method returns before any parameter is written.
        if (MoveData && anyPeriodChanged)
        {
            if (!(await CheckDateWhenMovePeriodes(newEndDate)))
            {
                return;
            }

            PeriodDataMover pdm = new PeriodDataMover(_data, _log, SingletonDialogService, _dispatcher, _mvm.Tables);
            bool moved = false;
            string oldBusyContent = BusyContent;
            try
            {
                BusyContent = "Выполняется перенос данных";
                await Task.Factory.StartNew(delegate
                {
                    try
                    {
                        pdm.MoveData(_data.TaxonomyInfo.Taxonomy.Parameters, changedDateParams);
                    }
                    catch (Exception ex)
                    {
                        // Logged inside the task and rethrown, so the await below also sees the
                        // failure and logs it again.
                        _log.Write("Ошибка при переносе данных", LogLevelEnum.Error, ex);
                        throw;
                    }
                });
                moved = true;
                _log.Write($"Перенос данных завершен. Перенесено {pdm.MovedVals} значений, не перенесено {pdm.SkippedVals} значений");
            }
            catch (Exception ex2)
            {
                _log.Write("Ошибка при переносе данных", LogLevelEnum.Error, ex2);
                await SingletonDialogService.ShowError("Ошибка при переносе данных: " + ex2.Message);
            }
            finally
            {
                BusyContent = oldBusyContent;
            }

            if (!moved)
            {
                return;
            }
        }

        _data.TaxonomyInfo.RefreshParameters();
        foreach (IParameterValue cp in changedParams)
        {
            // Values are matched to taxonomy parameters by local name; entries with no match are
            // skipped.
            if (!(_data.TaxonomyInfo.Taxonomy.Parameters.FirstOrDefault((XbrlTaxonomyNet.Parameter pp) => pp.Name.Name == cp.Name) is XbrlTaxonomyNet.Parameter ip))
            {
                continue;
            }

            if (cp is ParameterDateValue pds)
            {
                DateTime? value = pds.Value;
                if (!value.HasValue)
                {
                    ip.SetValue(null, _data.TaxonomyInfo);
                }
                else
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    value = pds.Value;
                    ip.SetValue(new XPath2Value(value.Value), _data.TaxonomyInfo);
#pragma warning restore CS0618 // Type or member is obsolete
                }
            }
            else if (!(cp is ParameterStringValue pss))
            {
                continue;
            }
            else
            {
                string sv = pss.Value ?? "";
                if (ip.Name.Name.StartsWith("local") && ip.Name.Name.EndsWith("address"))
                {
                    // Address values are written with forward slashes and URL path encoding, the
                    // counterpart of the decoding in RefreshParametersView.
                    sv = HttpUtility.UrlPathEncode(sv.Replace("\\", "/"));
                }

                ip.SetValue(new XPath2Value(sv), _data.TaxonomyInfo);
            }
        }

        if (newStartDate.HasValue || newEndDate.HasValue)
        {
            // The new period starts from the current one and replaces only the bounds that were
            // read. EndPeriod follows the end date only for NFOType SD or period type r.
            ContextPeriod newPeriod = new ContextPeriod(_data.Package.CurrentContextPeriod.StartDate, _data.Package.CurrentContextPeriod.EndDate);
            if (newStartDate.HasValue)
            {
                newPeriod.StartDate = newStartDate.Value;
            }

            if (newEndDate.HasValue)
            {
                newPeriod.EndDate = newEndDate.Value;
                if (_data.Package.EntryPoint.NFOType == "SD" || _data.Package.EntryPoint.ReportPeriodType == "r")
                {
                    _data.Package.EndPeriod = newPeriod.EndDate;
                }
            }

            _data.Package.CurrentContextPeriod = newPeriod;
        }

        _data.Package.RaisePeriodHeadersChanged();
        // Date-typed parameters and address parameters are also stored on the package as name and
        // value pairs; addresses are decoded again here.
        foreach (XbrlTaxonomyNet.Parameter p in _data.TaxonomyInfo.Taxonomy.Parameters)
        {
            if (p.As?.Name == "date")
            {
                _data.Package.SetPackageParameterValue(new PackageParameterValue(p.Name, p.GetValue(_data.TaxonomyInfo).GetResult<string>()));
            }
            else if (p.Name.Name.StartsWith("local") && p.Name.Name.EndsWith("address"))
            {
                string value2 = HttpUtility.UrlDecode(p.GetValue(_data.TaxonomyInfo).GetResult<string>());
                _data.Package.SetPackageParameterValue(new PackageParameterValue(p.Name, value2));
            }
        }

        _data.Package.IsChanged = true;
        // A date change collapses the main tree and notifies listeners through
        // PeriodParametersChangedMessage.
        if (anyPeriodChanged)
        {
            _mvm.CollapseAllNodes();
            WeakReferenceMessenger.Default.Send(new PeriodParametersChangedMessage());
        }

        changesApplied = true;
    }

    private async Task<bool> CheckStartEndDates(DateTime? startDate = default, DateTime? endDate = default)
    {
        PackageModel package = _data.Package;
        if (startDate.HasValue || endDate.HasValue)
        {
            DateTime? dateTime = startDate;
            DateTime value = package.CurrentContextPeriod.StartDate;
            if (dateTime.HasValue && dateTime.GetValueOrDefault() == value)
            {
                dateTime = endDate;
                value = package.CurrentContextPeriod.EndDate;
                if (dateTime.HasValue && dateTime.GetValueOrDefault() == value)
                {
                    return true;
                }
            }
        }

        return true;
    }


    /// <summary>
    /// Gregorian rule: divisible by 4 but not by 100, or divisible by 400; 2000 is a leap year,
    /// 1900 is not. Throws if the text is not an integer.
    /// </summary>
    private bool isLeapYear(string yearStr)
    {
        int year = int.Parse(yearStr);
        return (year % 4 == 0 && year % 100 != 0) || year % 400 == 0;
    }

    /// <summary>
    /// Allowed month-end days for monthly packages, as day.month strings: every month end except
    /// the quarter ends of March, June, September and December, with February 29 in leap years.
    /// </summary>
    private HashSet<string> getAppropriateDatesForM(string year)
    {
        if (isLeapYear(year))
        {
            return new HashSet<string> { "31.01", "29.02", "30.04", "31.05", "31.07", "31.08", "31.10", "30.11" };
        }

        return new HashSet<string> { "31.01", "28.02", "30.04", "31.05", "31.07", "31.08", "31.10", "30.11" };
    }

    /// <summary>
    /// Quarter ends accepted for quarterly packages; the year end is not among them.
    /// </summary>
    private HashSet<string> getAppropriateDatesForQ()
    {
        return new HashSet<string> { "31.03", "30.06", "30.09" };
    }

    private HashSet<string> getAppropriateDatesForY()
    {
        return new HashSet<string> { "31.12" };
    }

    private HashSet<string> getAppropriateDatesForHY()
    {
        return new HashSet<string> { "30.06" };
    }

    /// <summary>
    /// Checks the end date against the allowed day.month values for the entry point's period type
    /// m, q, y or half_year; the end date is the new one, or else the current period end. An
    /// unlisted date asks the user, and a refusal gives false. Other period types always pass, and
    /// for type q an end of 31.12 is asked about.
    /// </summary>
    private async Task<bool> CheckDateWhenMovePeriodes(DateTime? endDate)
    {
        DateTime date = (endDate.HasValue ? endDate.Value : _data.Package.CurrentContextPeriod.EndDate);
        // The custom format treats the dot as a literal, so the string compares directly with the
        // sets, as in 31.03.
        string dateStr = date.ToString("dd.MM");
        string yearStr = date.ToString("yyyy");
        if (_data.Package.EntryPoint.ReportPeriodType == "m" && !getAppropriateDatesForM(yearStr).Contains(dateStr) && !(await SingletonDialogService.AskUser("Для месячной точки входа отчетная дата может быть только на 31.01, 28/29.02, 30.04, 31.05, 31.07,31.08, 31.10, 30.11, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?")))
        {
            return false;
        }

        if (_data.Package.EntryPoint.ReportPeriodType == "q" && !getAppropriateDatesForQ().Contains(dateStr) && !(await SingletonDialogService.AskUser("Для квартальной точки входа отчетная дата может быть только на 31.03, 30.06, 30.09, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?")))
        {
            return false;
        }

        if (_data.Package.EntryPoint.ReportPeriodType == "y" && !getAppropriateDatesForY().Contains(dateStr) && !(await SingletonDialogService.AskUser("Для годовой точки входа отчетная дата может быть только на 31.12, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?")))
        {
            return false;
        }

        if (_data.Package.EntryPoint.ReportPeriodType == "half_year" && !getAppropriateDatesForHY().Contains(dateStr) && !(await SingletonDialogService.AskUser("Для полугодовой точки входа отчетная дата может быть только на 30.06, другие даты некорректны, отправленный в Банк России отчет принят не будет. Продолжить изменение?")))
        {
            return false;
        }

        return true;
    }
}
