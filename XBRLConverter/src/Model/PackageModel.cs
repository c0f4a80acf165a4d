/*
 * Holds the state of one conversion package: the identifier value, entry point, reporting periods,
 * units, decimals settings, filters and parameter values, plus the in-memory XBRL instance built
 * from them. Persisted state moves through PackageModelPOCO: the POCO constructor restores it and
 * GetPOCO snapshots it, while members marked XmlIgnore are rebuilt on demand. The instance is
 * created on first read of XBRLInstance from the entry point's xsd path, the identifier and the
 * package units. Units that the instance reports are looked up in the embedded full units list and
 * added back through AddUnit. Property setters go through OnPropertyChanged, which also sets the
 * IsChanged dirty flag once a listener is attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using XBRLConverter.Services;
using System.Xml.Serialization;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using XBRLConverter.QueryResults;
using TaxonomyReader;
using static XBRLConverter.MainWindow;
using XBRLConverter.Instance;
using CommonServiceLocator;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Mutable model bound to the UI through INotifyPropertyChanged; lazily built members such as
    /// the instance, the units catalogue and the cached entity are recreated on demand rather than
    /// stored.
    /// </summary>
    [Serializable]
    public class PackageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Becomes true once the "Default" decimals entry has been created by the lazy getter or
        /// reviewed by UpdateDefaultDecimalsUnitsPackageParameters; it round-trips through the POCO
        /// so that review happens only once per package.
        /// </summary>
        public bool DefaultDecimalsUnitsPackageParametersUpdated { get; set; } = false;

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
        /// <summary>
        /// Backing field for XBRLInstance; null until the getter first builds an empty instance.
        /// </summary>
        private XBRLConverter.Instance.Instance _xBRLInstance;
        /// <summary>
        /// Cache of the embedded full units catalogue, filled on the first read of AllUnits and
        /// used to validate units in AddUnit.
        /// </summary>
        private List<Unit> _allUnits;

        [XmlIgnore]
        private SerializableDictionary<string, DecimalsUnitsParameters> decimalsUnitsPackageParameters; // Коллекция параметров для нодов

        /// <summary>
        /// Keyed by qualified parameter name; GetEndPeriodDateForPackage reads the refPeriodEnd
        /// entry from here.
        /// </summary>
        private SerializableDictionary<System.Xml.XmlQualifiedName, PackageParameterValue> packageParameterValues;

        private SerializableDictionary<string, List<DomainInfo>> defaultFilter;
        private SerializableDictionary<string, List<AxisFilter>> customFilter;
        /// <summary>
        /// Both services are resolved when the object is created, so the service locator must be
        /// configured before any PackageModel is built; field initializers run before the
        /// constructor body, so _dispatcher is ready when ContextPeriodsManager receives it.
        /// </summary>
        private IDispatcherService _dispatcher = ServiceLocator.Current.GetInstance<IDispatcherService>();
        protected IMediatorService _mediator = ServiceLocator.Current.GetInstance<IMediatorService>();

        /// <summary>
        /// Builds a new, empty package. Decimals parameters, package parameters and filters stay
        /// null here and are created on first read by their getters. No PropertyChanged listener
        /// exists yet, so these assignments leave IsChanged false.
        /// </summary>
        public PackageModel(string ogrnValue, string name, string path, ContextPeriod currentContextPeriod, ContextPeriod currentAdditionalContextPeriod)
        {
            OgrnValue = ogrnValue;
            Name = name;
            PathForPackage = path;
            ContextPeriodsManager = new ContextPeriodsManager(currentContextPeriod, currentAdditionalContextPeriod, null, _dispatcher);
            Units = new List<Unit>();
            Files = new ObservableCollection<FileItem>();
            OpenedDimensions = new List<HycDimensionExt>();
            TableTuples = new SerializableDictionary<string, List<TableTuples>>();
            SliceEliminationCompleted = new Dictionary<RoleHeadersCombination, bool>();
        }

        /// <summary>
        /// Restores a package from its persisted form and replaces null collections with empty
        /// ones. TableTuples and SliceEliminationCompleted are not persisted and always start
        /// empty.
        /// </summary>
        public PackageModel(PackageModelPOCO poco)
        {
            // The IsAdditionalPeriodNeeded setter below overwrites this value with 3 or 4, so the
            // stored index survives only if it already matches that flag.
            IndexOfAdditionalColumnsInGrid = poco.IndexOfAdditionalColumnsInGrid;
            OgrnValue = poco.OgrnValue;
            Name = poco.Name;
            // ContextPeriodsManager is created before any period-dependent property is touched,
            // because CurrentContextPeriod and ContextPeriods delegate to it.
            ContextPeriodsManager = new ContextPeriodsManager(poco.CurrentContextPeriod, poco.CurrentAdditionalContextPeriod, poco.ContextPeriods, _dispatcher);
            EndPeriod = poco.EndPeriod;
            IsAdditionalPeriodNeeded = poco.IsAdditionalPeriodNeeded;
            EntryPoint = poco.EntryPoint;
            Version = poco.Version;
            XsdPointEntryName = poco.XsdPointEntryName;
            Files = poco.Files ?? new ObservableCollection<FileItem>();
            OutXBRLFileName = poco.OutXBRLFileName;
            Units = poco.Units ?? new List<Unit>();
            OpenedDimensions = poco.OpenedDimensions ?? new List<HycDimensionExt>();
            // A null dictionary from the POCO is kept as null; the getter then rebuilds it with a
            // fresh "Default" entry on its next read.
            DecimalsUnitsPackageParameters = poco.DecimalsUnitsPackageParameters;
            DefaultDecimalsUnitsPackageParametersUpdated = poco.DefaultDecimalsUnitsPackageParametersUpdated;
            PackageParameterValues = poco.PackageParameterValues;
            DefaultFilter = poco.DefaultFilter;
            CustomFilter = poco.CustomFilter;
            TableTuples = new SerializableDictionary<string, List<TableTuples>>();
            SliceEliminationCompleted = new Dictionary<RoleHeadersCombination, bool>();
        }

        /// <summary>
        /// Snapshot for persistence. Collections and dictionaries are assigned by reference, so the
        /// POCO and this model share them until one side replaces them.
        /// </summary>
        public PackageModelPOCO GetPOCO()
        {
            var poco = new PackageModelPOCO();

            poco.IndexOfAdditionalColumnsInGrid = IndexOfAdditionalColumnsInGrid;
            poco.OgrnValue = OgrnValue;
            poco.Name = Name;
            poco.CurrentContextPeriod = CurrentContextPeriod;
            poco.EndPeriod = EndPeriod;
            poco.CurrentAdditionalContextPeriod = CurrentAdditionalContextPeriod;
            poco.IsAdditionalPeriodNeeded = IsAdditionalPeriodNeeded;
            poco.ContextPeriods = ContextPeriods;
            poco.EntryPoint = EntryPoint;
            // EntryPoint must be set, or this line throws; a missing catalog path falls back to
            // the standard META-INF location.
            poco.CatalogPath = EntryPoint.PathCatalogXml ?? "\\META-INF\\catalog.xml";
            poco.Version = Version;
            poco.XsdPointEntryName = XsdPointEntryName;
            poco.Files = Files;
            poco.OutXBRLFileName = OutXBRLFileName;
            poco.Units = Units ?? new List<Unit>();
            poco.OpenedDimensions = OpenedDimensions ?? new List<HycDimensionExt>();
            // Reading the property here creates the dictionary with a "Default" entry if it was
            // still null, so the POCO gets that entry as well.
            poco.DecimalsUnitsPackageParameters = DecimalsUnitsPackageParameters;
            poco.DefaultDecimalsUnitsPackageParametersUpdated = DefaultDecimalsUnitsPackageParametersUpdated;
            poco.PackageParameterValues = PackageParameterValues;
            poco.DefaultFilter = DefaultFilter;
            poco.CustomFilter = CustomFilter;

            return poco;
        }
        /// <summary>
        /// The first read builds an empty instance, subscribes OnNewUnitAdded and announces
        /// InstanceCreated through the mediator. Removing the handler before adding it keeps a
        /// repeated wiring from producing duplicate calls. The setter's null check reads through
        /// the getter, so assigning null leads straight to a newly created and announced empty
        /// instance.
        /// </summary>
        [XmlIgnore]
        public Instance.Instance XBRLInstance { get { if (_xBRLInstance == null) { _xBRLInstance = CreateEmptyInstance(); _xBRLInstance.Facts.NewUnitAdded -= OnNewUnitAdded; _xBRLInstance.Facts.NewUnitAdded += OnNewUnitAdded; _mediator.Notify(MessageType.InstanceCreated, _xBRLInstance); } return _xBRLInstance; } set { _xBRLInstance = value; if (XBRLInstance != null) { XBRLInstance.Facts.NewUnitAdded -= OnNewUnitAdded; XBRLInstance.Facts.NewUnitAdded += OnNewUnitAdded; } } }

        /// <summary>
        /// Matches the reported measure case-insensitively as a substring of each catalogue Measure
        /// and takes the first hit. For example, "rub" matches "iso4217:RUB". If nothing matches,
        /// the call is ignored.
        /// </summary>
        public void OnNewUnitAdded(string measure)
        {
            var unitS = AllUnits.Where(f => f.Measure.IndexOf(measure, StringComparison.InvariantCultureIgnoreCase) >= 0);
            if (unitS.Any())
            {
                var unit = unitS.First();
                // AddUnit notifies the mediator and changes the instance's unit list, so it runs
                // through the dispatcher instead of on the caller's thread.
                _dispatcher.Invoke(() => { AddUnit(unit); });                
            }
        }

        /// <summary>
        /// Created over XBRLInstance on first read, which also creates the instance if needed;
        /// assigning null makes the next read build a new creator.
        /// </summary>
        [XmlIgnore]
        public AspectTupleInstanceCreator AspectTupleInstanceCreator { get { if (_aspectTupleInstanceCreator == null) _aspectTupleInstanceCreator = new AspectTupleInstanceCreator(XBRLInstance); return _aspectTupleInstanceCreator; } set => _aspectTupleInstanceCreator = value; }
        [XmlIgnore]
        private AspectTupleInstanceCreator _aspectTupleInstanceCreator = null;
        /// <summary>
        /// Instant period at the end date of the current context period.
        /// </summary>
        [XmlIgnore]
        public Period DefInstantPeriod => new Period(CurrentContextPeriod.EndDate);
        /// <summary>
        /// Duration from the first of January of the end date's year up to the end date, i.e. a
        /// year-to-date span.
        /// </summary>
        [XmlIgnore]
        public Period DefDurationPeriod => new Period(new DateTime(CurrentContextPeriod.EndDate.Year, 1, 1), CurrentContextPeriod.EndDate);
        /// <summary>
        /// Starts from the current period's end date. For entry points whose NFOType is "SD", a
        /// refPeriodEnd package parameter overrides it and must be in yyyy-MM-dd form, otherwise
        /// ParseExact throws FormatException. For all other types, EndPeriod overrides it when set.
        /// </summary>
        public DateTime GetEndPeriodDateForPackage()
        {
            var d = CurrentContextPeriod.EndDate;

            if (EntryPoint.NFOType == "SD")
            { 
                if (PackageParameterValues?.Count > 0)
                {
                    if(PackageParameterValues.TryGetValue(new System.Xml.XmlQualifiedName("refPeriodEnd", "http://parameters"), out PackageParameterValue pv))
                    {
                        d = DateTime.ParseExact(pv.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                }                 
            }
            else
            {
                if (EndPeriod.HasValue)
                    d = EndPeriod.Value;
            }

            return d;
        }

        public string GetXbrlFileName(bool isTemp = false)
        {
            // For example, identifier "123", xsd "ep_a.xsd" and a temp request give
            // "XBRL_123_ep_a_<yyyyMMdd>_Temp.xml"; Replace removes every ".xsd" occurrence in the
            // name, not just the extension.
            return string.Format("XBRL_{0}_{1}_{2}{3}.xml", OgrnValue, Path.GetFileName(EntryPoint.PathToXsd).Replace(".xsd", ""), GetEndPeriodDateForPackage().ToString("yyyyMMdd"), isTemp ? "_Temp" : "");
        }

        public string GetFilePath(bool isTemp = false)
        {
            return Path.Combine(PathForPackage, GetXbrlFileName(isTemp));
        }

        /// <summary>
        /// Each of these three getters returns the package unit with the given measure, creating it
        /// and adding it to Units when absent. Just reading them can grow Units, and Units must not
        /// be null.
        /// </summary>
        [XmlIgnore]
        public Unit PureUnit { get { Unit res = Units.FirstOrDefault(u => u.Measure == "xbrli:pure"); if (res == null) { res = new Unit("pure", "xbrli:pure"); Unit d = Units.FirstOrDefault(p => p.Measure == res.Measure); if (d == null) Units.Add(res); } return res; } }
        [XmlIgnore]
        public Unit DefaultUnit { get { Unit res = Units.FirstOrDefault(u => u.Measure == "iso4217:RUB"); if (res == null) { res = new Unit("RUB", "iso4217:RUB"); Unit d = Units.FirstOrDefault(p => p.Measure == res.Measure); if (d == null) Units.Add(res); } return res; } }
        [XmlIgnore]
        public Unit SharesUnit { get { Unit res = Units.FirstOrDefault(u => u.Measure == "xbrli:shares"); if (res == null) { res = new Unit("shares", "xbrli:shares"); Unit d = Units.FirstOrDefault(p => p.Measure == res.Measure); if (d == null) Units.Add(res); } return res; } }
        /// <summary>
        /// Maps an XSD item type to a default unit: text, boolean, time and date types get pure,
        /// integers get shares and monetary gets the default currency unit. Any other type returns
        /// null.
        /// </summary>
        public Unit GetUnit(XsdType elType)
        {
            Unit u = null;
            switch (elType)
            {
                case XsdType.String:
                case XsdType.Boolean:
                case XsdType.Time:
                case XsdType.DateItemType:
                    u = PureUnit;
                    break;
                case XsdType.Integer:
                    u = SharesUnit;
                    break;
                case XsdType.Monetary:
                    u = DefaultUnit;
                    break;
            }
            return u;
        }

        private Entity _defEntity = null;
        [XmlIgnore]
        public Entity DefEntity { get { return _defEntity ?? (_defEntity = new Entity("http://www.cbr.ru", OgrnValue)); } }

        /// <summary>
        /// Kept at 3 or 4 by the IsAdditionalPeriodNeeded setter.
        /// </summary>
        public int IndexOfAdditionalColumnsInGrid { get; set; }
        public string CatalogPath { get; set; }
        public string PathForPackage { get; set; }
        /// <summary>
        /// Dirty flag. OnPropertyChanged sets it for every other property, and skips it for
        /// "IsChanged" itself, which avoids endless recursion.
        /// </summary>
        private bool _isChanged = false;
        [XmlIgnore]
        public bool IsChanged
        {
            get => _isChanged;
            set { _isChanged = value; OnPropertyChanged(new PropertyChangedEventArgs("IsChanged")); }
        }
        public string OgrnValue
        {
            get
            {
                return _ogrnValue;
            }
            set
            {
                // Dropping the cached entity makes DefEntity rebuild with the new value; an
                // instance that already exists keeps the entity it was created with.
                _ogrnValue = value; _defEntity = null;
                OnPropertyChanged(new PropertyChangedEventArgs("OgrnValue"));
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        public ContextPeriod CurrentContextPeriod
        {
            get
            {
                // Current and additional periods live in ContextPeriodsManager; this model only
                // forwards to it and raises its own notification.
                return this.ContextPeriodsManager.CurrentContextPeriod;
            }
            set
            {
                this.ContextPeriodsManager.CurrentContextPeriod = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentContextPeriod"));
            }
        }

        /// <summary>
        /// Used as the output end date for non-"SD" entry points when it has a value.
        /// </summary>
        public DateTime? EndPeriod { get; set; }

        public ContextPeriod CurrentAdditionalContextPeriod
        {
            get
            {
                return this.ContextPeriodsManager.CurrentAdditionalContextPeriod;
            }
            set
            {
                this.ContextPeriodsManager.CurrentAdditionalContextPeriod = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CurrentAdditionalContextPeriod"));
            }
        }
        public bool IsAdditionalPeriodNeeded
        {
            get
            {
                return _isAdditionalPeriodNeeded;
            }
            set
            {
                _isAdditionalPeriodNeeded = value;
                // The grid shows one extra column when an additional period is present, so the
                // index becomes 4 instead of 3.
                if (_isAdditionalPeriodNeeded)
                    IndexOfAdditionalColumnsInGrid = 4;
                else IndexOfAdditionalColumnsInGrid = 3;
                OnPropertyChanged(new PropertyChangedEventArgs("IsAdditionalPeriodNeeded"));
            }
        }

        /// <summary>
        /// The header properties are computed and have no setters, so callers must invoke this
        /// after changing period dates for bound headers to refresh.
        /// </summary>
        public void RaisePeriodHeadersChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("HeaderForCurrentPeriod"));
            OnPropertyChanged(new PropertyChangedEventArgs("HeaderForCurrentAdditionalPeriod"));
        }

        public string HeaderForCurrentPeriod
        {
            get
            {
                return CurrentContextPeriod.StartDate.ToString("dd.MM.yyyy") + " - " + CurrentContextPeriod.EndDate.ToString("dd.MM.yyyy");
            }
        }

        public string HeaderForCurrentAdditionalPeriod
        {
            get
            {
                // Returns an empty string when no additional period is used, so a bound header
                // shows blank.
                if (IsAdditionalPeriodNeeded)
                    return CurrentAdditionalContextPeriod.StartDate.ToString("dd.MM.yyyy") + " - " + CurrentAdditionalContextPeriod.EndDate.ToString("dd.MM.yyyy");
                else return "";
            }
        }

        public ObservableCollection<ContextPeriod> ContextPeriods
        {
            get
            {
                // Read-only view of the manager's non-current periods; GetPOCO persists this same
                // collection.
                return this.ContextPeriodsManager.OthersPeriods;
            }
        }
        public EntryPoint EntryPoint
        {
            get
            {
                return _entryPoint;
            }
            set
            {
                _entryPoint = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EntryPoint"));
            }
        }

        private string _schemaReferenceHref = null;
        public string SchemaReferenceHref { get => _schemaReferenceHref ?? (_schemaReferenceHref = "http:/" + EntryPoint?.PathToXsd.Replace("\\", "/")); }
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Version"));
            }
        }
        public string PackageFullPath
        {
            get
            {
                return _packageFullPath;
            }
            set
            {
                _packageFullPath = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PackageFullPath"));
            }
        }
        public string PackageFullName
        {
            get
            {
                // Package file path: Name plus the ".pkg" extension inside PathForPackage.
                return Path.Combine(PathForPackage, Name + ".pkg");
            }
        }
        public string XsdPointEntryName
        {
            get
            {
                return _xsdPointEntryName;
            }
            set
            {
                _xsdPointEntryName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("XsdPointEntryName"));
            }
        }

        public ObservableCollection<FileItem> Files
        {
            get
            {
                return _files;
            }
            set
            {
                _files = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Files"));
            }
        }

        public string ProtokolFileName
        {
            get
            {
                return _protokolFileName;
            }
            set
            {
                _protokolFileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ProtokolName"));
            }
        }

        public string OutXBRLFileName
        {
            get
            {
                return _outXBRLFileName;
            }
            set
            {
                // When the name actually changes, the previous output file in PathForPackage is
                // deleted unless the new name ends in "_Temp". File.Delete does not throw for a
                // missing file. A null new name also triggers deletion.
                if (_outXBRLFileName == value)
                    return;
                if (!string.IsNullOrEmpty(_outXBRLFileName) && (Path.GetFileNameWithoutExtension(value)?.EndsWith("_Temp") != true))
                    File.Delete(Path.Combine(PathForPackage, _outXBRLFileName));
                _outXBRLFileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("OutXBRLFileName"));
            }
        }

        /// <summary>
        /// Units chosen for this package; changes to it raise no PropertyChanged, and AddUnit is
        /// the path that also updates the instance and mediator.
        /// </summary>
        public List<Unit> Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
            }
        }

        [XmlIgnore]
        public List<Unit> AllUnits
        {
            get
            {
                // The catalogue is loaded once; later reads reuse the same list.
                if (_allUnits == null)
                {
                    _allUnits = new List<Unit>(LoadAllUnits().ListUnitsAll);
                    OnPropertyChanged(new PropertyChangedEventArgs("AllUnits"));
                }
                return _allUnits;
            }
        }
        /// <summary>
        /// Deserializes the embedded units catalogue on every call. If the resource name does not
        /// match, the stream is null and the StreamReader constructor throws.
        /// </summary>
        public ListUnitsPOCO LoadAllUnits()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ListUnitsPOCO));
            Assembly assem = Assembly.GetExecutingAssembly();
            using (Stream stream = assem.GetManifestResourceStream("XBRLConverter.Resources.UnitsFullList.xml"))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    var res = (ListUnitsPOCO)xmlSerializer.Deserialize(sr);
                    return res;
                }
            }
        }

        public List<HycDimensionExt> OpenedDimensions { get; set; }

        [XmlIgnore]
        public FootNoteLink FootNoteLink { get { return XBRLInstance.FootNoteLink; } set { XBRLInstance.FootNoteLink = value; } }

        /// <summary>
        /// Per-table tuple lists kept only in memory; GetTuplesForTable creates entries on demand.
        /// </summary>
        [XmlIgnore]
        public SerializableDictionary<string, List< TableTuples>> TableTuples { get; set; }

        [XmlIgnore]
        public Dictionary<RoleHeadersCombination, bool> SliceEliminationCompleted { get; }

        /// <summary>
        /// Get-or-create: an unknown key gets a new empty list stored under it, so the caller can
        /// add to the returned list directly.
        /// </summary>
        public List<TableTuples> GetTuplesForTable(string key)
        {
            List<TableTuples> list = null;
            if (!TableTuples.TryGetValue(key, out list))
            {
                list = new List<TableTuples>();
                TableTuples.Add(key, list);
            }
            return list;
        }

        /// <summary>
        /// A null dictionary is replaced on read by one holding only a standard "Default" entry,
        /// and the updated flag is set so the legacy check in
        /// UpdateDefaultDecimalsUnitsPackageParameters is skipped.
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
        /// Standard defaults: 0 decimals for integers and shares, 2 for monetary and pure, and the
        /// default currency unit; reading DefaultUnit also adds that unit to Units if missing.
        /// </summary>
        private DecimalsUnitsParameters GetDefaultDecimalsUnitsParametersInt()
        {
            DecimalsUnitsParameters defaultParameters = new DecimalsUnitsParameters();
            defaultParameters.DecimalsInteger = 0;
            defaultParameters.DecimalsMonetary = 2;
            defaultParameters.DecimalsPure = 2;
            defaultParameters.DecimalsShares = 0;
            defaultParameters.Unit = DefaultUnit;
            return defaultParameters;
        }

        public DecimalsUnitsParameters GetDecimalsUnitsParameters(string key)
        {
            DecimalsUnitsParameters parameters = null;
            // A null or unknown key falls back to "Default"; if that entry has been removed from a
            // non-null dictionary, the indexer throws KeyNotFoundException.
            if (key == null || !DecimalsUnitsPackageParameters.TryGetValue(key, out parameters))
            {
                return DecimalsUnitsPackageParameters["Default"];
            }
            else
                return parameters;
        }

        public void ResetDecimalsUnitsParameters()
        {
            // Keys are copied to a list first, because removing entries while enumerating the live
            // key collection throws InvalidOperationException.
            List<string> keys = DecimalsUnitsPackageParameters.Keys.Where(p => !"Default".Equals(p)).ToList<string>();
            foreach (string key in keys)
            {
                DecimalsUnitsPackageParameters.Remove(key);
            }
        }

        /// <summary>
        /// Inserts or replaces the entry for parameters.Role. Saving the "Default" role also clears
        /// every role-specific entry, so all roles fall back to the new default.
        /// </summary>
        public void SetDecimalsUnitsParameters(DecimalsUnitsParameters parameters)
        {
            DecimalsUnitsParameters currentParameters = null;
            if (!DecimalsUnitsPackageParameters.TryGetValue(parameters.Role, out currentParameters))
            {
                DecimalsUnitsPackageParameters.Add(parameters.Role, parameters);
            }
            else
            {
                DecimalsUnitsPackageParameters[parameters.Role] = parameters;
            }

            //Если значения сброшены на верхнем уровне, то прописываем это значения по всему дереву
            if ("Default".Equals(parameters.Role))
                ResetDecimalsUnitsParameters();
        }

        /// <summary>
        /// One-time migration of stored defaults. If the "Default" entry has 0 decimals for
        /// integer, monetary and pure, shares being ignored, it is replaced by the standard values,
        /// so 0/0/0 becomes 0/2/2 with the currency unit. The flag is set afterward either way, so
        /// later calls do nothing.
        /// </summary>
        public void UpdateDefaultDecimalsUnitsPackageParameters()
        {
            if (!DefaultDecimalsUnitsPackageParametersUpdated)
            {
                if (DecimalsUnitsPackageParameters.ContainsKey("Default"))
                {
                    DecimalsUnitsParameters currDefUnitParams = DecimalsUnitsPackageParameters["Default"];
                    if (currDefUnitParams.DecimalsInteger == 0 && currDefUnitParams.DecimalsMonetary == 0 && currDefUnitParams.DecimalsPure == 0)
                    {
                        DecimalsUnitsPackageParameters.Remove("Default");
                        DecimalsUnitsPackageParameters.Add("Default", GetDefaultDecimalsUnitsParametersInt());
                    }
                }
            }
            DefaultDecimalsUnitsPackageParametersUpdated = true;
        }

        public SerializableDictionary<System.Xml.XmlQualifiedName, PackageParameterValue> PackageParameterValues
        {
            get
            {
                // Created empty on first read, so callers and GetPOCO never get null from this
                // getter.
                if (packageParameterValues == null)
                {
                    packageParameterValues = new SerializableDictionary<System.Xml.XmlQualifiedName, PackageParameterValue>();
                }
                return packageParameterValues;
            }
            set
            {
                packageParameterValues = value;
            }
        }

        /// <summary>
        /// Inserts or replaces by QName, so at most one value is kept per parameter name.
        /// </summary>
        public void SetPackageParameterValue(PackageParameterValue value)
        {
            if (PackageParameterValues.ContainsKey(value.QName))
                PackageParameterValues[value.QName] = value;
            else
                PackageParameterValues.Add(value.QName, value);
        }

        /// <summary>
        /// The unit must be in the full catalogue or a plain Exception is thrown. It is added to
        /// Units, with a PackageUnitCreated notice, only when new, and to the instance's units if
        /// missing. Reading XBRLInstance here creates the instance if needed.
        /// </summary>
        public void AddUnit(Unit unit)
        {
            if (!AllUnits.Contains(unit))
                throw new Exception($"Значение unit={unit}не содержится в списке допустимых");

            if (!Units.Contains(unit))
            {
                Units.Add(unit);
                _mediator.Notify(MessageType.PackageUnitCreated, null);
            }

            if (!XBRLInstance.Units.Contains(unit))
                XBRLInstance.Units.Add(unit);
        }

        [XmlIgnore]
        public ContextPeriodsManager ContextPeriodsManager
        {
            get;
            private set;
        }

        public SerializableDictionary<string, List<DomainInfo>> DefaultFilter
        {
            get
            {
                // Created empty on first read, like CustomFilter below.
                if (defaultFilter == null)
                    defaultFilter = new SerializableDictionary<string, List<DomainInfo>>();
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
                    customFilter = new SerializableDictionary<string, List<AxisFilter>>();
                return customFilter;
            }
            set
            {
                customFilter = value;
            }
        }

        /// <summary>
        /// Builds a bare instance with explicit-member domain checking on, a "simple" schema
        /// reference computed like SchemaReferenceHref, an entity from OgrnValue, and the package
        /// units not already present. Event wiring and the InstanceCreated notice happen in the
        /// XBRLInstance getter, not here.
        /// </summary>
        public XBRLConverter.Instance.Instance CreateEmptyInstance()
        {
            Instance.Instance instance = new Instance.Instance() { CheckExplicitMemberDomainExists = true };
            var reference = "http:/" + EntryPoint?.PathToXsd.Replace("\\", "/");
            instance.SchemaReference = new XBRLConverter.Instance.SchemaReference("simple", reference);
            instance.Entity = GetNewEntity(OgrnValue);

            foreach(Unit u in Units)
                if (!instance.Units.Contains(u))
                    instance.Units.Add(u);

            return instance;
        }

        /// <summary>
        /// Uses the same identifier scheme as DefEntity, but always builds a new object.
        /// </summary>
        public static Entity GetNewEntity(string identifierValue)
        {
            return new Entity("http://www.cbr.ru", identifierValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The current period comes first, then the additional period when enabled, then every
        /// other period except periodDel. periodDel is compared by reference and excluded only from
        /// the others, never from the current or additional slots.
        /// </summary>
        internal List<ContextPeriod> GetPeriodsWithoutCurrent(ContextPeriod periodDel)
        {
            List<ContextPeriod> periodSet = new List<ContextPeriod>();
            periodSet.Add(CurrentContextPeriod);

            if (IsAdditionalPeriodNeeded)
                periodSet.Add(CurrentAdditionalContextPeriod);

            foreach (ContextPeriod period in ContextPeriods)
                if (!ReferenceEquals(period, periodDel))
                    periodSet.Add(period);
            return periodSet;
        }

        /// <summary>
        /// Метод возвращает ContextPeriod по его имени
        /// </summary>
        /// <param name="NameContext"></param>
        /// <returns></returns>
        public ContextPeriod GetContextPeriodByName(string NameContext)
        {
            // Searches only the other periods, not the current or additional ones, using an exact
            // case-sensitive name match; the first match wins and null means not found.
            ContextPeriod contextPeriod = null;
            foreach (var item in ContextPeriods)
                if (item.Name == NameContext)
                {
                    contextPeriod = item;
                    break;
                }
            return contextPeriod;
        }


        /// <summary>
        /// Runs only when a listener is attached, and sets IsChanged before notifying, so handlers
        /// already see the package as modified. Without listeners, neither the event nor the dirty
        /// flag fires.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                if (e.PropertyName != "IsChanged")
                    IsChanged = true;
                PropertyChanged(this, e);
            }
        }
    }


    /// <summary>
    /// One package parameter: a qualified name and its string value. The parameterless constructor
    /// is what XmlSerializer needs to recreate instances.
    /// </summary>
    public class PackageParameterValue
    {
        public PackageParameterValue()
        {

        }

        public PackageParameterValue(System.Xml.XmlQualifiedName qName, string value)
        {
            QName = qName;
            Value = value;
        }

        /// <summary>
        /// Used as the key in PackageParameterValues, for example the refPeriodEnd parameter read
        /// for "SD" entry points.
        /// </summary>
        public System.Xml.XmlQualifiedName QName { get; set; }
        public string Value { get; set; }
    }
}
