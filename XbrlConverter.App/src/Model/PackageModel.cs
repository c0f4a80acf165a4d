/*
 * Holds the state of one conversion package and exposes it to bound views through
 * INotifyPropertyChanged: identity and paths, reporting periods kept by a ContextPeriodsManager,
 * units, decimals settings, package parameters and filters. A model is built either from
 * constructor arguments or from a saved PackageModelPOCO, and GetPOCO copies the persistent part
 * back out for saving. The XBRL instance is created lazily on first access; when its facts report
 * a new measure, the matching unit from an embedded full list is added to both the package and the
 * instance through the dispatcher service. Setters that go through OnPropertyChanged also mark the
 * package as changed whenever something is listening.
 */
using TaxonomyReader;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using XbrlConverter.App.Messages;
using XbrlConverter.Instance;
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    [Serializable]
    public class PackageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Field initializers run before either constructor body, so the resolved dispatcher is
        /// already available when both constructors hand it to ContextPeriodsManager.
        /// </summary>
        private IDispatcherService _dispatcher = Ioc.Default.GetService<IDispatcherService>();

        /// <summary>
        /// Builds a new package from scratch; EntryPoint, EndPeriod and decimals settings stay
        /// unset here, and EntryPoint must be assigned before GetPOCO, GetXbrlFileName or
        /// SchemaReferenceHref are used, since they read its members.
        /// </summary>
        public PackageModel(string ogrnValue, string name, string path, ContextPeriod currentContextPeriod, ContextPeriod currentAdditionalContextPeriod, OpenModeEnum openMode = OpenModeEnum.package)
        {
            OgrnValue = ogrnValue;
            Name = name;
            PathForPackage = path;
            // No list of other periods is passed for a new package, only the current and
            // additional periods.
            ContextPeriodsManager = new ContextPeriodsManager(
                                                              currentContextPeriod,
                                                              currentAdditionalContextPeriod,
                null,
                _dispatcher
                );

            Units = new List<Unit>(); Files = new ObservableCollection<FileItem>();
            OpenedDimensions = new List<HycDimensionExt>();
            TableTuples = new SerializableDictionary<string, List<TableTuples>>();
            SliceEliminationCompleted = new Dictionary<RoleHeadersCombination, bool>();
            OpenMode = openMode;
        }

        /// <summary>
        /// Restores a package from its saved form; setters raise PropertyChanged here, but no
        /// handler is attached yet, so IsChanged stays false after loading.
        /// </summary>
        public PackageModel(PackageModelPOCO poco, OpenModeEnum openMode = OpenModeEnum.package)
        {
            // IsAdditionalPeriodNeeded's setter below overwrites this with 3 or 4, so the saved
            // value only holds until then.
            IndexOfAdditionalColumnsInGrid = poco.IndexOfAdditionalColumnsInGrid;

            OgrnValue = poco.OgrnValue;
            Name = poco.Name;
            ContextPeriodsManager = new ContextPeriodsManager(poco.CurrentContextPeriod,
                poco.CurrentAdditionalContextPeriod,
                poco.ContextPeriods,
                _dispatcher
                );

            EndPeriod = poco.EndPeriod;
            IsAdditionalPeriodNeeded = poco.IsAdditionalPeriodNeeded;
            EntryPoint = poco.EntryPoint;
            Version = poco.Version;
            XsdPointEntryName = poco.XsdPointEntryName;
            // Null collections from older or partial saves are replaced with empty ones, so later
            // code can enumerate and add without null checks.
            Files = poco.Files ?? new ObservableCollection<FileItem>();
            OutXBRLFileName = poco.OutXBRLFileName;
            Units = poco.Units ?? new List<Unit>();
            OpenedDimensions = poco.OpenedDimensions ?? new List<HycDimensionExt>();
            // This uses the setter, not the lazy getter, so a null saved value stays null until
            // the first read builds the "Default" entry.
            DecimalsUnitsPackageParameters = poco.DecimalsUnitsPackageParameters;
            DefaultDecimalsUnitsPackageParametersUpdated = poco.DefaultDecimalsUnitsPackageParametersUpdated;
            PackageParameterValues = poco.PackageParameterValues;
            DefaultFilter = poco.DefaultFilter;
            CustomFilter = poco.CustomFilter;
            // Table tuples and slice-elimination flags are not part of the saved form and always
            // start empty after loading.
            TableTuples = new SerializableDictionary<string, List<TableTuples>>();
            SliceEliminationCompleted = new Dictionary<RoleHeadersCombination, bool>();
            OpenMode = openMode;
        }


        /// <summary>
        /// The snapshot shares the live collections and dictionaries rather than copying them.
        /// Getters run in initializer order, so reading DecimalsUnitsPackageParameters may first
        /// create the "Default" entry and set DefaultDecimalsUnitsPackageParametersUpdated to true,
        /// which the later line then saves. PackageParameterValues, DefaultFilter and CustomFilter
        /// are read through lazy getters, so the snapshot gets empty dictionaries rather than
        /// nulls. When the entry point has no catalog path, the fixed META-INF catalog path is
        /// stored instead.
        /// </summary>
        public PackageModelPOCO GetPOCO()
        {
            return new PackageModelPOCO()
            {
                IndexOfAdditionalColumnsInGrid = IndexOfAdditionalColumnsInGrid,
                OgrnValue = OgrnValue,
                Name = Name,
                CurrentContextPeriod = CurrentContextPeriod,
                EndPeriod = EndPeriod,
                CurrentAdditionalContextPeriod = CurrentAdditionalContextPeriod,
                IsAdditionalPeriodNeeded = IsAdditionalPeriodNeeded,
                ContextPeriods = ContextPeriods,
                EntryPoint = EntryPoint,
                CatalogPath = EntryPoint.PathCatalogXml ?? "\\META-INF\\catalog.xml",
                Version = Version,
                XsdPointEntryName = XsdPointEntryName,
                Files = Files,
                OutXBRLFileName = OutXBRLFileName,
                Units = Units ?? new List<Unit>(),
                OpenedDimensions = OpenedDimensions ?? new List<HycDimensionExt>(),
                DecimalsUnitsPackageParameters = DecimalsUnitsPackageParameters,
                DefaultDecimalsUnitsPackageParametersUpdated = DefaultDecimalsUnitsPackageParametersUpdated,
                PackageParameterValues = PackageParameterValues,
                DefaultFilter = DefaultFilter,
                CustomFilter = CustomFilter
            };
        }




        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Fields

        private string _name;
        private string _protokolFileName;
        private string _outXBRLFileName;
        private string _packageFullPath;
        private string _ogrnValue;
        private string _xsdPointEntryName;
        private string _version;

        private ObservableCollection<FileItem> _files;
        private List<Unit> _units;
        private EntryPoint _entryPoint;
        private bool _isAdditionalPeriodNeeded;

        private Instance.Instance _xBRLInstance;

        [XmlIgnore()]
        private AspectTupleInstanceCreator _aspectTupleInstanceCreator;


        private Instance.Entity _defEntity;
        private bool _isChanged;

        private string _schemaReferenceHref;

        private List<Unit> _allUnits;
        /// <summary>
        /// Defaults to full package mode; only the constructors change it.
        /// </summary>
        private OpenModeEnum openMode = OpenModeEnum.package;

        [XmlIgnore]
        SerializableDictionary<string, DecimalsUnitsParameters> decimalsUnitsPackageParameters;

        SerializableDictionary<XmlQualifiedName, PackageParameterValue> packageParameterValues;

        SerializableDictionary<string, List<DomainInfo>> defaultFilter;
        SerializableDictionary<string, List<AxisFilter>> customFilter;
        #endregion

        #region Properties


        /// <summary>
        /// Reading this never returns null: the first read, or the first read after a null was
        /// assigned, builds an empty instance from the current package state, subscribes to its
        /// new-unit event and broadcasts InstanceCreatedMessage.
        /// </summary>
        [XmlIgnore()]
        public Instance.Instance XBRLInstance
        {
            get
            {
                if (_xBRLInstance == null)
                {
                    _xBRLInstance = CreateEmptyInstance();
                    // Unsubscribing before subscribing keeps exactly one OnNewUnitAdded
                    // subscription per instance even if this runs repeatedly.
                    _xBRLInstance.Facts.NewUnitAdded -= OnNewUnitAdded;
                    _xBRLInstance.Facts.NewUnitAdded += OnNewUnitAdded;
                    WeakReferenceMessenger.Default.Send(new InstanceCreatedMessage());

                }
                return _xBRLInstance;
            }
            set
            {
                _xBRLInstance = value;
                // The check reads through the getter, so assigning null immediately builds,
                // subscribes and announces a fresh empty instance instead of leaving the field
                // null.
                if (XBRLInstance != null)
                {
                    XBRLInstance.Facts.NewUnitAdded -= OnNewUnitAdded;
                    XBRLInstance.Facts.NewUnitAdded += OnNewUnitAdded;
                }
            }
        }

        /// <summary>
        /// Looks the reported measure up in the embedded full unit list by case-insensitive
        /// substring, so "RUB" matches a measure such as "iso4217:RUB"; when several units contain
        /// the text, the first in list order wins. An unknown measure is silently ignored. The
        /// addition is handed to the dispatcher service because AddUnit changes the bound Units
        /// list and sends a message.
        /// </summary>
        public void OnNewUnitAdded(string measure)
        {

            var p = AllUnits.Where(f => f.Measure.IndexOf(measure, StringComparison.InvariantCultureIgnoreCase) >= 0);
            if (p.Any())
            {
                var unit = p.First();
                _dispatcher.Invoke(new Action(() =>
                {
                    AddUnit(unit);
                }));

            }
        }

        [XmlIgnore()]
        public AspectTupleInstanceCreator AspectTupleInstanceCreator
        {
            get { return _aspectTupleInstanceCreator; }
            set { _aspectTupleInstanceCreator = value; }
        }

        [XmlIgnore]
        public Period DefInstantPeriod => new Period(CurrentContextPeriod.EndDate);

        /// <summary>
        /// Runs from 1 January of the current period's end year to that end date, so an end date in
        /// September covers the nine months of that year.
        /// </summary>
        [XmlIgnore]
        public Period DefDurationPeriod => new Period(new DateTime(CurrentContextPeriod.EndDate.Year, 1, 1), CurrentContextPeriod.EndDate);

        /// <summary>
        /// Picks the date that goes into the output file name. For NFOType "SD" it uses the
        /// refPeriodEnd package parameter, parsed strictly as yyyy-MM-dd, so any other format
        /// throws. For "KO" a month-end EndPeriod rolls to the 1st of the next month, for example
        /// 31 March becomes 1 April, while any other day is used as is. All other types use
        /// EndPeriod when set. Whenever nothing applies, the current context period's end date is
        /// returned.
        /// </summary>
        public DateTime GetEndPeriodDateForPackage()
        {
            var endDate = CurrentContextPeriod.EndDate;
            if (EntryPoint.NFOType == "SD")
            {
                if (PackageParameterValues?.Count>0 &&
                PackageParameterValues.TryGetValue(new XmlQualifiedName("refPeriodEnd", "http://parameters"), out var pp))
                    endDate = DateTime.ParseExact(pp.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            else if (EntryPoint.NFOType == "KO")
            {
                if (EndPeriod.HasValue && EndPeriod.Value.Day == DateTime.DaysInMonth(EndPeriod.Value.Year, EndPeriod.Value.Month))
                    endDate = new DateTime(EndPeriod.Value.Year, EndPeriod.Value.Month, 1).AddMonths(1);
                else if (EndPeriod.HasValue)
                    endDate = EndPeriod.Value;
            }
            else if (EndPeriod.HasValue)
                endDate = EndPeriod.Value;
            return endDate;
        }
        /// <summary>
        /// Builds "XBRL_{OGRN}_{xsd name}_{yyyyMMdd}.xml", with "_Temp" before the extension for
        /// temporary files. For OGRN "123" and an entry point "ep_main.xsd" this gives
        /// "XBRL_123_ep_main_" plus the package end date. Every ".xsd" occurrence in the schema
        /// file name is removed, not only the extension.
        /// </summary>
        public string GetXbrlFileName(bool isTemp= false)
        {
            return $"XBRL_{OgrnValue}_{Path.GetFileName(EntryPoint.PathToXsd).Replace(".xsd", "")}_{GetEndPeriodDateForPackage().ToString("yyyyMMdd")}{(isTemp ? "_Temp" : "")}.xml";
        }

        public string GetFilePath(bool isTemp = false)
        {
            return Path.Combine(PathForPackage, GetXbrlFileName(isTemp));
        }

        /// <summary>
        /// Returns the package's pure unit and, when none exists yet, creates it and adds it to
        /// Units; unlike AddUnit, this neither adds it to the XBRL instance nor sends a message.
        /// The two getters below follow the same pattern for RUB and shares.
        /// </summary>
        [XmlIgnore]
        public Unit PureUnit
        {
            get
            {
                Unit res = Units.FirstOrDefault(u => u.Measure == "xbrli:pure");
                if (res == null)
                {
                    res = new Unit("pure", "xbrli:pure");
                    if (Units.FirstOrDefault(p => p.Measure == res.Measure) == null)
                    {
                        Units.Add(res);
                    }
                }
                return res;
            }
        }

        [XmlIgnore]
        public Unit DefaultUnit
        {
            get
            {
                Unit res = Units.FirstOrDefault(u => u.Measure == "iso4217:RUB");
                if (res == null)
                {
                    res = new Unit("RUB", "iso4217:RUB");
                    if (Units.FirstOrDefault(p => p.Measure == res.Measure) == null)
                    {
                        Units.Add(res);
                    }
                }
                return res;
            }
        }

        [XmlIgnore]
        public Unit SharesUnit
        {
            get
            {
                Unit res = Units.FirstOrDefault(u => u.Measure == "xbrli:shares");
                if (res == null)
                {
                    res = new Unit("shares", "xbrli:shares");
                    if (Units.FirstOrDefault(p => p.Measure == res.Measure) == null)
                    {
                        Units.Add(res);
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Получение соответсвующей элементу единицы измерения в XBRL инстансе
        /// </summary>
        /// <param name="elType">Тип элемента XBRL инстанса</param>
        /// <returns>Единица измерения</returns>
        public Unit GetUnit(XsdType elType)
        {
            Unit res = null;
            switch (elType)
            {
                case XsdType.Boolean:
                case XsdType.Date:
                case XsdType.Enumeration:
                case XsdType.Integer:
                    res = PureUnit;
                    break;
                case XsdType.Shares:
                    res = SharesUnit;
                    break;
                case XsdType.Monetary:
                    res = DefaultUnit;
                    break;
                default:
                    break;
            }
            return res;
        }

        [XmlIgnore]
        public Instance.Entity DefEntity => _defEntity ?? (_defEntity = new Instance.Entity("http://www.cbr.ru", OgrnValue ?? "1111111111111"));

        public int IndexOfAdditionalColumnsInGrid { get; set; }

        public string CatalogPath { get; set; }

        public string PathForPackage { get; set; }

        /// <summary>
        /// Dirty flag for the package; OnPropertyChanged sets it to true for every other property
        /// it raises, and assigning false still notifies listeners.
        /// </summary>
        [XmlIgnore]
        public bool IsChanged
        {
            get { return _isChanged; }
            set
            {
                _isChanged = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChanged)));
            }
        }

        public string OgrnValue
        {
            get { return _ogrnValue; }
            set
            {
                _ogrnValue = value;
                // Drops the cached DefEntity so it is rebuilt with the new identifier, and the
                // file name display is refreshed because the name includes the OGRN.
                _defEntity = null;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OgrnValue)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayOutXBRLFileName)));
            }
        }
        public string DisplayOutXBRLFileName => GetXbrlFileName(false);

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// Stored in ContextPeriodsManager rather than in this class; changing it does not refresh
        /// the header texts, so callers use RaisePeriodHeadersChanged for that.
        /// </summary>
        public ContextPeriod CurrentContextPeriod
        {
            get { return ContextPeriodsManager.CurrentContextPeriod; }
            set
            {
                ContextPeriodsManager.CurrentContextPeriod = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentContextPeriod)));
            }
        }
        public DateTime? EndPeriod { get; set; }


        public ContextPeriod CurrentAdditionalContextPeriod
        {
            get { return ContextPeriodsManager.CurrentAdditionalContextPeriod; }
            set
            {
                ContextPeriodsManager.CurrentAdditionalContextPeriod = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentAdditionalContextPeriod)));
            }
        }

        /// <summary>
        /// Also sets the grid column index: 4 when the additional period is shown, otherwise 3.
        /// </summary>
        public bool IsAdditionalPeriodNeeded
        {
            get { return _isAdditionalPeriodNeeded; }
            set
            {
                _isAdditionalPeriodNeeded = value;

                if (_isAdditionalPeriodNeeded)
                {
                    IndexOfAdditionalColumnsInGrid = 4;
                }
                else IndexOfAdditionalColumnsInGrid = 3;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAdditionalPeriodNeeded)));
            }
        }

        /// <summary>
        /// Header texts are derived from the current periods and raise no events themselves, so
        /// this must be called after the periods change for bound headers to update.
        /// </summary>
        public void RaisePeriodHeadersChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HeaderForCurrentPeriod)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HeaderForCurrentAdditionalPeriod)));
        }

        public string HeaderForCurrentPeriod
        {
            get
            {
                return CurrentContextPeriod.StartDate.ToString("dd.MM.yyyy") + " - "
                    + CurrentContextPeriod.EndDate.ToString("dd.MM.yyyy");
            }
        }

        /// <summary>
        /// Returns an empty string when no additional period is used, even though
        /// CurrentAdditionalContextPeriod may still hold a value.
        /// </summary>
        public string HeaderForCurrentAdditionalPeriod
        {
            get
            {
                if (IsAdditionalPeriodNeeded)
                {
                    return CurrentAdditionalContextPeriod.StartDate.ToString("dd.MM.yyyy") + " - "
                    + CurrentAdditionalContextPeriod.EndDate.ToString("dd.MM.yyyy");
                }
                return "";
            }
        }

        /// <summary>
        /// The live collection owned by ContextPeriodsManager; editing it changes the manager's
        /// state directly.
        /// </summary>
        public ObservableCollection<ContextPeriod> ContextPeriods
        {
            get
            {
                return ContextPeriodsManager.OthersPeriods;
            }
        }

        public EntryPoint EntryPoint
        {
            get { return _entryPoint; }
            set
            {
                _entryPoint = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EntryPoint)));
            }
        }

        public string SchemaReferenceHref => _schemaReferenceHref ??
                                                    (_schemaReferenceHref = "http:/" + EntryPoint?.PathToXsd
                                                 .Replace("..", "").Replace("\\", "/"));

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Version)));
            }
        }

        public string PackageFullPath
        {
            get { return _packageFullPath; }
            set
            {
                _packageFullPath = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PackageFullPath)));
            }
        }

        public string XsdPointEntryName
        {
            get { return _xsdPointEntryName; }
            set
            {
                // Stored with forward slashes so the name looks the same whatever separator the
                // caller used; null stays null.
                _xsdPointEntryName = value?.Replace('\\', '/');
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(XsdPointEntryName)));
            }
        }

        public ObservableCollection<FileItem> Files
        {
            get { return _files; }
            set
            {
                _files = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Files)));
            }
        }

        /// <summary>
        /// Имя файла протокола конвертации без расширения
        /// </summary>
        public string ProtokolFileName
        {
            get { return _protokolFileName; }
            set
            {
                _protokolFileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ProtokolName"));
            }
        }

        /// <summary>
        /// Setting the same value does nothing. When a previous non-empty name is replaced, the old
        /// file in PathForPackage is deleted unless the new name's stem ends with "_Temp", so
        /// switching to a temporary file keeps the previous output; a null new name also leads to
        /// deletion. File.Delete does not fail when the file is already gone. The POCO constructor
        /// goes through here with no previous name, so nothing is deleted while loading.
        /// </summary>
        public string OutXBRLFileName
        {
            get { return _outXBRLFileName; }
            set
            {
                if (_outXBRLFileName == value) return;
                if (!string.IsNullOrEmpty(_outXBRLFileName))
                {
                    if (Path.GetFileNameWithoutExtension(value)?.EndsWith("_Temp") != true)
                        File.Delete(Path.Combine(PathForPackage, _outXBRLFileName));
                }
                _outXBRLFileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OutXBRLFileName)));
            }
        }

        public List<Unit> Units
        {
            get { return _units; }
            set { _units = value; }
        }
        /// <summary>
        /// The full catalogue of allowed units, read from the embedded resource on first access and
        /// cached; AddUnit and OnNewUnitAdded check against this list.
        /// </summary>
        [XmlIgnore]
        public List<Unit> AllUnits
        {
            get
            {
                if (_allUnits == null)
                {
                    _allUnits = new List<Unit>(LoadAllUnits().ListUnitsAll);
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllUnits)));
                }
                return _allUnits;
            }
        }
        /// <summary>
        /// Deserializes the embedded unit list again on every call; use AllUnits for the cached
        /// copy. The resource name must match the embedded file exactly, or there is no stream to
        /// read.
        /// </summary>
        public ListUnitsPOCO LoadAllUnits()
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(ListUnitsPOCO));

            using (Stream textReader = typeof(ListUnitsPOCO).Assembly.GetManifestResourceStream("XbrlConverter.App.Assets.Files.UnitsFullList.xml"))
            {
                using (StreamReader sw = new StreamReader(textReader))
                    return (ListUnitsPOCO)deserializer.Deserialize(sw);
            }
        }

        public List<HycDimensionExt> OpenedDimensions { get; set; }

        /// <summary>
        /// Forwards to the XBRL instance, so reading or setting it builds the instance first if
        /// none exists.
        /// </summary>
        [XmlIgnore()]
        public FootNoteLink FootNoteLink
        {
            get { return XBRLInstance.FootNoteLink; }
            set { XBRLInstance.FootNoteLink = value; }
        }
        #endregion

        #region InternalDataPackage

        [XmlIgnore]
        public SerializableDictionary<string, List<TableTuples>> TableTuples { get; set; }

        [XmlIgnore]
        public Dictionary<RoleHeadersCombination, bool> SliceEliminationCompleted { get; }
        /// <summary>
        /// Get-or-create: the returned list is the one stored under the key, so items the caller
        /// adds stay in TableTuples.
        /// </summary>
        public List<TableTuples> GetTuplesForTable(string key)
        {
            List<TableTuples> p = null;
            if (!TableTuples.TryGetValue(key, out p))
            {
                p = new List<TableTuples>();
                TableTuples.Add(key, p);
            }
            return p;
        }
        #endregion





        /// <summary>
        /// Decimals settings keyed by role, with "Default" as the fallback. When no dictionary is
        /// set, the first read creates one holding the built-in defaults and marks the defaults as
        /// already updated, so UpdateDefaultDecimalsUnitsPackageParameters will not rewrite them.
        /// </summary>
        public SerializableDictionary<string, DecimalsUnitsParameters> DecimalsUnitsPackageParameters
        {
            get
            {
                if (decimalsUnitsPackageParameters == null)
                {
                    decimalsUnitsPackageParameters = new SerializableDictionary<string, DecimalsUnitsParameters>();
                    decimalsUnitsPackageParameters.Add("Default", GetDefaultDecimalsUnitsParametersInt());
                    DefaultDecimalsUnitsPackageParametersUpdated = true;
                }
                return decimalsUnitsPackageParameters;
            }
            set
            {
                decimalsUnitsPackageParameters = value;
            }
        }

        /// <summary>
        /// Built-in defaults: 0 decimals for integers and shares, 2 for monetary and pure values,
        /// with RUB as the unit; reading DefaultUnit can add RUB to Units.
        /// </summary>
        private DecimalsUnitsParameters GetDefaultDecimalsUnitsParametersInt()
        {
            return new DecimalsUnitsParameters()
            {
                DecimalsInteger = 0,
                DecimalsMonetary = 2,
                DecimalsPure = 2,
                DecimalsShares = 0,
                Unit = DefaultUnit
            };
        }

        /// <summary>
        /// A null or unknown role falls back to the "Default" entry; this assumes "Default" is
        /// present, otherwise the indexer throws.
        /// </summary>
        public DecimalsUnitsParameters GetDecimalsUnitsParameters(string key)
        {
            DecimalsUnitsParameters res = null;
            if (key == null || !DecimalsUnitsPackageParameters.TryGetValue(key, out res))
            {
                return DecimalsUnitsPackageParameters["Default"];
            }
            return res;
        }

        public void ResetDecimalsUnitsParameters()
        {

            // The keys are copied with ToList first, because removing from the dictionary while
            // enumerating its Keys would throw.
            foreach (var p in DecimalsUnitsPackageParameters.Keys.Where(p => !"Default".Equals(p)).ToList())
            {
                DecimalsUnitsPackageParameters.Remove(p);
            }
        }

        /// <summary>
        /// Inserts or replaces the entry for the parameters' role. Saving a new "Default" also
        /// removes all role-specific entries, so every role then uses the new defaults.
        /// </summary>
        public void SetDecimalsUnitsParameters(DecimalsUnitsParameters parameters)
        {
            DecimalsUnitsParameters res = null;
            if (!DecimalsUnitsPackageParameters.TryGetValue(parameters.Role, out res))
            {
                DecimalsUnitsPackageParameters.Add(parameters.Role, parameters);
            }
            else DecimalsUnitsPackageParameters[parameters.Role] = parameters;
            if ("Default".Equals(parameters.Role))
            { ResetDecimalsUnitsParameters(); }
        }

        public bool DefaultDecimalsUnitsPackageParametersUpdated { get; set; }

        /// <summary>
        /// One-time upgrade of loaded settings: if the flag is not yet set and the stored "Default"
        /// has 0 integer, 0 monetary and 0 pure decimals, it is replaced with the built-in 0/2/2
        /// set; shares decimals are not checked. The flag is set afterwards in every case, so later
        /// calls do nothing.
        /// </summary>
        public void UpdateDefaultDecimalsUnitsPackageParameters()
        {

            if (!DefaultDecimalsUnitsPackageParametersUpdated)
            {
                if (DecimalsUnitsPackageParameters.ContainsKey("Default"))
                {
                    var res = DecimalsUnitsPackageParameters["Default"];
                    if (res.DecimalsInteger == 0 &&
                        (res.DecimalsMonetary == 0) &&
                        (res.DecimalsPure == 0))
                    {
                        DecimalsUnitsPackageParameters.Remove("Default");
                        DecimalsUnitsPackageParameters.Add("Default", GetDefaultDecimalsUnitsParametersInt());
                    }
                }
            }
            DefaultDecimalsUnitsPackageParametersUpdated = true;
        }

        /// <summary>
        /// Параметры пакета
        /// </summary>
        public SerializableDictionary<XmlQualifiedName, PackageParameterValue> PackageParameterValues
        {
            get
            {
                if (packageParameterValues == null)
                {
                    packageParameterValues = new SerializableDictionary<XmlQualifiedName, PackageParameterValue>();
                }
                return packageParameterValues;
            }
            set
            {
                packageParameterValues = value;
            }
        }

        /// <summary>
        /// Задает значение параметра пакета
        /// </summary>
        public void SetPackageParameterValue(PackageParameterValue value)
        {
            // Upsert keyed by QName; XmlQualifiedName compares by name and namespace, so a value
            // with the same qualified name replaces the previous one. GetEndPeriodDateForPackage
            // reads refPeriodEnd from here.
            if (PackageParameterValues.ContainsKey(value.QName))
                PackageParameterValues[value.QName] = value;
            else PackageParameterValues.Add(value.QName, value);
        }

        /// <summary>
        /// Добавление единицы измерения и регистрация в пакете и в инстансе если нужно
        /// </summary>
        /// <param name="unit">Создаваемая единица измерения</param>
        public void AddUnit(Unit unit)
        {
            if (AllUnits.Contains(unit))
            {
                if (!Units.Contains(unit))
                {
                    Units.Add(unit);
                    WeakReferenceMessenger.Default.Send(new PackageUnitCreatedMessage());
                }
                if (!XBRLInstance.Units.Contains(unit))
                {
                    XBRLInstance.Units.Add(unit);
                }
            }
            else
            {
                throw new Exception($"Значение {nameof(unit)}={unit}не содержится в списке допустимых");
            }
        }

        public SerializableDictionary<string, List<DomainInfo>> DefaultFilter
        {
            get
            {
                if (defaultFilter == null)
                {
                    defaultFilter = new SerializableDictionary<string, List<DomainInfo>>();
                }
                return defaultFilter;
            }
            set
            {
                defaultFilter = value;
            }
        }

        public SerializableDictionary<string, List<AxisFilter>> CustomFilter
        {
            get
            {
                if (customFilter == null)
                {
                    customFilter = new SerializableDictionary<string, List<AxisFilter>>();
                }
                return customFilter;
            }
            set
            {
                customFilter = value;
            }
        }

        /// <summary>
        /// Assigned only by the constructors; this class also reads and writes the current periods
        /// through it.
        /// </summary>
        [XmlIgnore]
        public ContextPeriodsManager ContextPeriodsManager { get; private set; }

        /// <summary>
        /// Builds an instance with explicit member domain checking on, a "simple" schema reference
        /// from the entry point's XSD path with slashes normalized, a new entity for the current
        /// OGRN and a copy of each package unit, skipping duplicates. It does not subscribe to unit
        /// events; the XBRLInstance getter does that.
        /// </summary>
        public Instance.Instance CreateEmptyInstance()
        {
            Instance.Instance res = new Instance.Instance()
            {
                CheckExplicitMemberDomainExists = true
            };
            string schemeRef = "http:/" + EntryPoint?.PathToXsd.Replace("\\", "/");
            res.SchemaReference = new SchemaReference("simple", schemeRef);
            res.Entity = GetNewEntity(OgrnValue);

            foreach (Unit unit in Units)
            {
                if (!res.Units.Contains(unit))
                    res.Units.Add(unit);
            }
            return res;
        }

        /// <summary>
        /// Creates an entity under the same identifier scheme as DefEntity, but with no fallback
        /// for a null identifier.
        /// </summary>
        public static Instance.Entity GetNewEntity(string identifierValue)
        {
            return new Instance.Entity("http://www.cbr.ru", identifierValue);
        }

        /// <summary>
        /// Получить список всех доступных периодов за исключением указанного
        /// (включая текущий и дополнительный период, если задана соответствующая настройка).
        /// </summary>
        /// <param name="periodDel">Исключаемый период</param>
        internal List<ContextPeriod> GetPeriodsWithoutCurrent(ContextPeriod periodDel)
        {
            var periods = new List<ContextPeriod>();
            periods.Add(CurrentContextPeriod);
            if (IsAdditionalPeriodNeeded)
                periods.Add(CurrentAdditionalContextPeriod);
            foreach (ContextPeriod p in ContextPeriods)
            {
                if ((object)p != (object)periodDel)
                    periods.Add(p);
            }
            return periods;
        }

        public OpenModeEnum OpenMode
        {
            get => openMode;
            private set => openMode = value;
        }

        /// <summary>
        /// Any open mode other than package counts as view mode.
        /// </summary>
        public bool IsInViewMode => !(openMode == OpenModeEnum.package);

        #region Events

        /// <summary>
        /// Returns the first period with that name from ContextPeriods only, or null when none
        /// matches.
        /// </summary>
        public ContextPeriod GetContextPeriodByName(string NameContext)
        {
            ContextPeriod res = null;
            foreach (var p in ContextPeriods)
            {
                if (p.Name == NameContext)
                {
                    res = p;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Raises the event only when a handler is attached, and first marks the package as changed
        /// for any property except IsChanged itself, because IsChanged's setter calls back here and
        /// would otherwise recurse without end. Changes made with no listeners, such as during
        /// construction, leave IsChanged untouched.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                if (e.PropertyName != nameof(IsChanged))
                {
                    IsChanged = true;
                }
                PropertyChanged(this, e);
            }
        }
        #endregion
    }
}
