/*
 * Holds the editable data of one XBRL fact for a tree row: the main value, an additional-period
 * value and named past values, plus unit, decimals and format settings, and raises PropertyChanged
 * for bindings. AllValues gathers these values on each read. Unit, FormatType and FormatValue read
 * from, or write through to, the instance facts behind those values. After a write,
 * SetValueToTheSameFactValues copies the new setting to other FactValue objects that share a
 * ValueClass, through SetValueWithoutSettingToInstance. Defaults come from
 * DecimalsUnitsParameters, found through the first-level tree item, and from the data service's
 * package.
 */
namespace XBRLConverter.Xbrl_Handle
{
    using Microsoft.Practices.ServiceLocation;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;
    using System.Linq;
    using System.Windows;
    using TaxonomyReader;
    using TaxonomyReaderApp;
	using System.Collections.ObjectModel;
    using XBRLConverter.Taxonomy;
    using XBRLConverter.Model;
    using XBRLConverter.Infrastructure;
    using XBRLConverter.Services;
    using XBRLConverter.LocalStorage;
    using XBRLConverter.Instance;
    using System.Collections.Specialized;
    using System.Windows.Threading;

    /// <summary>
    /// Represents a <see cref="FactValue"/> element of the XBRL Instance.
    /// </summary>
    public class FactValue : INotifyPropertyChanged, IEnumItems
    {
        /// <summary>
        /// Resolved when the object is constructed, so the service locator must already be
        /// configured before any FactValue is created.
        /// </summary>
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();
        private ValueClass _value;
        private ValueClass _additionalValue;
        private DateTime? _reportDate;
        private XsdType _type = XsdType.STRING;
        /// <summary>
        /// Returned by the FormatValue getter whenever no instance fact supplies decimals, or when
        /// the type is not numeric.
        /// </summary>
        private long? _formatValue = 0;
        private XsdPeriodType _periodType;
        private FormatTypeEnum? _formatType = null;
        /// <summary>
        /// Keys are added to AllValues after "value" and "additionalValue", so a past-value key
        /// equal to either of them makes the AllValues getter throw on the duplicate Add.
        /// </summary>
        private Dictionary<string, ValueClass> _pastValues = new Dictionary<string, ValueClass>();
        private Dictionary<string, string> _enumItems;
        private string _namespacePrefix;
        private Unit _unit;
        
        private string _keyPath;
        private string _pattern;
		private List<string> _typedNodeId = new List<string>();
        /// <summary>
        /// Cache for the first-level ancestor of the owner; the TreeViewItemOwner setter clears it.
        /// </summary>
        private TreeViewItem rootViewTreeItem;
        public TreeViewItem treeViewItemOwner;

        public TreeViewItem RootViewTreeItem
        {
            get
            {
                // With no owner the cache stays null, so the parent walk is retried on the next
                // read once an owner is set.
                if (rootViewTreeItem == null)
                {
                    if (TreeViewItemOwner != null)
                        rootViewTreeItem = GetFirstTreeViewItem(TreeViewItemOwner);
                    else
                        rootViewTreeItem = null;
                }

                return rootViewTreeItem;
            }
        }

        public TreeViewItem TreeViewItemOwner
        {
            get { return treeViewItemOwner; }
            set
            {
                treeViewItemOwner = value;
                // Clearing the cache makes the next RootViewTreeItem read walk up from the new
                // owner.
                rootViewTreeItem = null;
            }
        }

        public bool IsCreate { get; set; }
        private IConcept conceptRef = null;
        private string _keyPathDisplay;
        /// <summary>
        /// Static and shared by every instance; EnumItems returns it for concepts that are not
        /// enumerations, so anything added to it would show for all of them.
        /// </summary>
        private static Dictionary<string, string> EmptyEnumItemsCollection = new Dictionary<string, string>();
        /// <summary>
        /// The six numeric types for which decimals and units apply; the FormatType getter and
        /// setter and the FormatValue getter test membership in this list.
        /// </summary>
        public static List<XsdType> TYPES_WITH_FORMAT_AND_CURRENCY = new List<XsdType>() { XsdType.DECIMALItemType, XsdType.DECIMAL, XsdType.MONETARYItemType, XsdType.INTEGERItemType, XsdType.INTEGER, XsdType.LONGItemType };

        public FactValue(TreeViewItem tvi, bool processMediatorNotifications = true)
        {
            // Both value holders get the same notification flag; the owner is assigned last
            // through the property, which also resets the root cache.
            _value = new ValueClass(processMediatorNotifications);
            _additionalValue = new ValueClass(processMediatorNotifications);
            IsCreate = false;
            TreeViewItemOwner = tvi;
        }

		/// <summary>
		/// Return the package
		/// </summary>
		public PackageModel Package
		{
			get
			{
				// Looked up on every read; with no main view model the result is null, and the
				// AllValues getter checks for that.
				var mvm = ServiceLocator.Current.GetInstance<IMainViewModel>();
				return mvm != null ? mvm.Package : null;
			}
		}

        /// <summary>
        /// Actual value of the element. For example: "5".
        /// </summary>
		public ValueClass Value
		{
            get { return _value; }
            set
			{
                _value = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Value"));
            }
        }

        public ValueClass AdditionalValue
        {
            get { return _additionalValue; }
            set
            {
                _additionalValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AdditionalValue"));
            }
        }

        public Dictionary<string, ValueClass> AllValues
        {
            get
            {
                // A new dictionary is built on every read, so adding to it changes nothing here.
                // The order is "value", then "additionalValue" only when the package needs an
                // additional period, then the past values. Example: with no additional period and
                // two past values, Count is 3.
                Dictionary<string, ValueClass> tmpDict = new Dictionary<string, ValueClass> { { "value", Value } };
                if (Package != null && Package.IsAdditionalPeriodNeeded)
                    tmpDict.Add("additionalValue", AdditionalValue);
                foreach (KeyValuePair<string, ValueClass> value in PastValues)
                    tmpDict.Add(value.Key, value.Value);
                return tmpDict;
            }
        }

        /// <summary>
        /// Value for the past year. For example: "6".
        /// </summary>
        public Dictionary<string, ValueClass> PastValues
        {
            get { return _pastValues; }
            set
            {
                _pastValues = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PastValues"));
            }
        }

        /// <summary>
        /// Axises and members in the "axis;member;axis;member" format
        /// </summary>
        public string KeyPath
        {
            get
            {
                return _keyPath;
            }

            set
            {
                _keyPath = value;
                // The display form is recomputed on every assignment of the key path.
                KeyPathDisplay = _keyPath;
            }
        }

        /// <summary>
        /// Axises and members in the "axis;member;axis;member" format
        /// </summary>
        public string KeyPathDisplay
        {
            get
            {
                return _keyPathDisplay;
            }

            private set
            {
                // Both delimiters become ';', so axis-member pairs and the separators between them
                // look the same; a null key path stays null.
                _keyPathDisplay = value?.Replace(TreeViewItem.DELIMITER_BETWEEN_AXISES_WITH_MEMBERS, ';').Replace(TreeViewItem.DELIMITER_BETWEEN_AXIS_AND_MEMBER, ';');
            }
        }

        public string KeyPathWithoutDate { get; set; }

        public Unit Unit
        {
            get
            {
				// The unit of the first value in AllValues order that has an instance fact wins.
				// The getter does not read _unit, so without any instance fact the result always
				// comes from GetDefUnit.
				if (AllValues.Count > 0)
					foreach (var tmpValue in AllValues.Values)
						if (tmpValue?.FactFromInstance != null)
							return tmpValue.FactFromInstance.Unit;

				return GetDefUnit();
			}

			set {
                // A unit that is not visible is ignored; null passes through to SetUnit, which
                // does nothing with it.
                if (value != null)
				    if(!value.IsVisible)
					    return;
                SetUnit(value);
            }
        }

        public void SetUnit(Unit value)
        {
            // The package is marked changed only when an existing unit is replaced by a different
            // one; the first assignment does not count as a change.
            if (value != null)
                if(_unit != null)
                    if (_unit != value)
                        if(Package != null)
                            Package.ChangesInTreeWereMade = true;
            if (value != null)
            {
                _unit = value;

                // Units are written only to instance facts of non-text types; string, enumeration,
                // true/false and yes/no values keep their units.
                foreach (var tmpVal in AllValues.Values)
                    if (tmpVal?.FactFromInstance != null)
                        if (tmpVal.ElType != XsdType.STRING && tmpVal.ElType != XsdType.dtr_enumerationItem &&
                            tmpVal.ElType != XsdType.dtr_true_false && tmpVal.ElType != XsdType.dtr_yes_no)
                        tmpVal.FactFromInstance.Unit = value;

                // Sharing FactValue objects receive the new _unit after the instance facts are
                // updated.
                SetValueToTheSameFactValues("Unit");
            }
        }

		public List<string> TypedNodeId
		{
			get
			{
				return _typedNodeId;
			}
			set
			{
				_typedNodeId = value;
			}
		}

		public string NameForInstance { get; set; }

        public XsdType ElType
        {
            get { return _type; }          
            set
            {
                // The stored type is derived from ConceptRef's type through
                // TableCellValue.GetLegacyElType, so NamespacePrefix and NameForInstance must be
                // set before this setter runs for the concept lookup to succeed.
                _type = TableCellValue.GetLegacyElType(ConceptRef?.Type);
                Value.ElType = _type;
                if (AdditionalValue != null)
                    AdditionalValue.ElType = _type;
                if (_type == XsdType.dtr_enumerationItem)
                    _enumItems = new Dictionary<string, string>();               

                // Assigning FormatType runs its setter: numeric types get Разрядность, which
                // writes default decimals to the instance facts, and all other types get null.
                switch (_type)
                {
                    case XsdType.STRING:
                    case XsdType.dtr_enumerationItem:
                    case XsdType.dtr_true_false:
                    case XsdType.dtr_yes_no:
                        FormatType = null;
                        break;
                    case XsdType.MONETARYItemType:
                    case XsdType.INTEGERItemType:
                    case XsdType.DECIMALItemType:
                    case XsdType.INTEGER:
                    case XsdType.LONGItemType:
                    case XsdType.DECIMAL:
                        FormatType = FormatTypeEnum.Разрядность;
                        break;
                    default:
                        FormatType = null;
                        break;
                }
            }
        }

        public string Pattern
        {
            get { return _pattern; }
            set
            {
                _pattern = value;
                // A null or empty pattern is stored but is not copied to the values.
                if (!string.IsNullOrEmpty(value))
                {
                    foreach (var tmpVal in AllValues.Values)
                        tmpVal.Pattern = value;
                }
            }
        }

        public string EnumRole { get; set; }
        public string ElType_str { get; set; }

        public DateTime? ReportDate
        {
            get { return _reportDate; }
            set
            {       
                _reportDate = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ReportDate"));
            }
        }        
        
        public ContextElement ContextElement { get; set; }

        public bool IsLineItem { get; set; }

        public bool IsTyped { get; set; }
        public string NamespacePrefix
        {
            get
            {
                return _namespacePrefix;
            }
            set
            {
                // The prefix is stored in lower case; assigning null keeps the previous prefix.
                if (value != null)
                    _namespacePrefix = value.ToLower();
            }
        }
        public string PreferredLabelRole { get; set; }

        public bool Nillable { get; set; }       

        public XsdPeriodType PeriodType 
        {
            get
            {
                return _periodType;
            }
            set
            {
                _periodType = value;                
                OnPropertyChanged(new PropertyChangedEventArgs("PeriodType"));
            }
        }

        /// <summary>
        /// Monetary types take the unit from the tree's parameters first and fall back to the
        /// package default; other types ask the package for a unit by type, giving null when there
        /// is no package.
        /// </summary>
        public Unit GetDefUnit()
        {
            var dataType = DecimalsUnitsManager.GetDataType(ElType);
            if (dataType == DecimalsUnitsManager.DataType.Monetary)
                return DecimalsUnitsParameters.Unit ?? _data.Package.DefaultUnit;
            else
                return _data.Package?.GetUnit(ElType);            
        }

        /// <summary>
        /// Shares use the integer decimals setting; types outside the four listed categories have
        /// no default and get null.
        /// </summary>
        public long? GetDefDecimals()
        {
            var dataType = DecimalsUnitsManager.GetDataType(ElType);
            switch(dataType)
            {
                case DecimalsUnitsManager.DataType.Integer:
                    return DecimalsUnitsParameters.DecimalsInteger;
                case DecimalsUnitsManager.DataType.Monetary:
                    return DecimalsUnitsParameters.DecimalsMonetary;
                case DecimalsUnitsManager.DataType.Pure:
                    return DecimalsUnitsParameters.DecimalsPure;
                case DecimalsUnitsManager.DataType.Shares:
                    return DecimalsUnitsParameters.DecimalsInteger;
            }
            return null;
        }

        public FormatTypeEnum? FormatType
        {
            get
            {
                // For numeric types the read is not passive: if any value has an instance fact,
                // Разрядность is stored into _formatType and returned.
                if (TYPES_WITH_FORMAT_AND_CURRENCY.Contains(ElType))
                {
                    foreach (var tmpVal in AllValues.Values)
                        if (tmpVal?.FactFromInstance != null)
                        {
                            _formatType = FormatTypeEnum.Разрядность;
                            break;
                        }
                }
                return _formatType;
            }
            set
            {
                // The instance facts are touched only when a non-null format differs from the
                // current one. dec stays null unless the type is numeric and the format is
                // Разрядность. Example: if the default decimals are 2, each instance fact gets
                // "2"; if the default is null, Nullable.ToString gives "", not null.
                if(value.HasValue && _formatType != value)
                {
                    string dec = null;
                    string zer = null;
                    if (TYPES_WITH_FORMAT_AND_CURRENCY.Contains(ElType))
                    {
                        if (value == FormatTypeEnum.Разрядность)
                            dec = GetDefDecimals().ToString();
                    }
                    foreach (var tmpVal in AllValues.Values)
                        if (tmpVal?.FactFromInstance != null)
                        {
                            tmpVal.FactFromInstance.Decimals = dec;
                        }
                        else
                        {
                            // A value without an instance fact resets the stored decimals to the
                            // default.
                            _formatValue = GetDefDecimals();
                        }
                    // Only a change from an existing format marks the package changed, so the
                    // first assignment from the ElType setter does not.
                    if (_formatType.HasValue)
                        this.Package.ChangesInTreeWereMade = true;
                }
                          
                // The field is stored, propagated and the notifications are raised even when the
                // value is null or unchanged.
                _formatType = value;                
                SetValueToTheSameFactValues("FormatType");
                OnPropertyChanged(new PropertyChangedEventArgs("FormatType"));
                // FormatTypeInt, IsFormatTypeSelected and FormatValue depend on the format type,
                // so bindings to them are refreshed as well.
                OnPropertyChanged(new PropertyChangedEventArgs("FormatTypeInt"));
                OnPropertyChanged(new PropertyChangedEventArgs("IsFormatTypeSelected"));
                OnPropertyChanged(new PropertyChangedEventArgs("FormatValue"));
            }
        }

        public int FormatTypeInt
        {
            // A missing format type is reported as 1; otherwise the enum's numeric value is
            // returned.
            get { return FormatType == null ? 1 : (int)FormatType; }
        }

        public long? FormatValue
        {
            get
            {
                // The first instance fact decides. Empty decimals fall back to the default.
                // Text that is not a number, for example "INF", becomes 0.
                if (TYPES_WITH_FORMAT_AND_CURRENCY.Contains(ElType))
                {
                    foreach (var tmpVal in AllValues.Values)
                        if (tmpVal?.FactFromInstance != null)
                            return string.IsNullOrEmpty(tmpVal.FactFromInstance.Decimals) ? GetDefDecimals() : long.TryParse(tmpVal.FactFromInstance.Decimals, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long decimals) ? decimals : 0;
                }
                return _formatValue;
            }
            set
            {
                _formatValue = value;
                string dec = null;
                string zer = null;
                // The same six types as TYPES_WITH_FORMAT_AND_CURRENCY.
                if (ElType == XsdType.MONETARYItemType || ElType == XsdType.INTEGERItemType || ElType == XsdType.DECIMALItemType || ElType == XsdType.LONGItemType || ElType == XsdType.INTEGER || ElType == XsdType.DECIMAL)
                {
                    // Assigning null stores the default decimals for the type instead.
                    if (!_formatValue.HasValue)
                        _formatValue = GetDefDecimals();
                    // dec is filled only when some instance fact already has Decimals; otherwise
                    // every instance fact gets null. Example: assigning 3 while one fact holds "2"
                    // writes "3" to all instance facts.
                    if (AllValues.Values.FirstOrDefault(p => p.FactFromInstance?.Decimals != null) != null)
                        dec = Convert.ToString(_formatValue, System.Globalization.CultureInfo.InvariantCulture);
                }
                foreach (var tmpVal in AllValues.Values)
                    if (tmpVal?.FactFromInstance != null)
                    {
                        tmpVal.FactFromInstance.Decimals = dec;
                    }
                
                SetValueToTheSameFactValues("FormatValue");
                // Unlike the FormatType setter, every assignment marks the package changed, even
                // if the value is unchanged.
                this.Package.ChangesInTreeWereMade = true;

                OnPropertyChanged(new PropertyChangedEventArgs("FormatValue"));
            }
        }

        /// <summary>
        /// Covers every entry of AllValues, including the additional and past values.
        /// </summary>
        private void SetValueToTheSameFactValues (string valName)
        {
            foreach (var tmpDict in AllValues)
                SetValueToFactsOfValues(tmpDict.Value, valName);
        }

        private void SetValueToFactsOfValues(ValueClass val, string valName)
        {
            // Only values that hold data and are shared by more than one FactValue are propagated;
            // a value with a single parent belongs to this object alone.
            if (val.Value != null)
                if (val.Parents.Count > 1)
				{
					foreach (FactWithPeriodName fact in val.Parents)
					{
						if (fact.Fact == this) //Если фактвэлью ссылается сам на себя, то пропускаем фактвэлью
						{
							continue;
						}

						switch (valName)
						{
							case "FormatValue":
								// The other FactValue receives this object's stored field, not the
								// text on the instance fact.
								fact.Fact.SetValueWithoutSettingToInstance(_formatValue, valName);
								break;
							case "FormatType":
								fact.Fact.SetValueWithoutSettingToInstance(_formatType, valName);
								break;
							case "Unit":
								fact.Fact.SetValueWithoutSettingToInstance(_unit, valName);
								break;
						}
					}
                }
        }

        /// <summary>
        /// Sets only the field and raises the notification: it neither writes to instance facts nor
        /// propagates again, so two sharing FactValue objects do not keep updating each other.
        /// </summary>
        public void SetValueWithoutSettingToInstance(object val, string valName)
        {
            switch (valName)
            {
                case "FormatValue":
                    _formatValue = (long?)val;
                    break;
                case "FormatType":
                    _formatType = (FormatTypeEnum?)val;
                    break;
                case "Unit":
                    // Text-like types do not store a unit, matching the filter in SetUnit.
                    if (ElType != XsdType.STRING && ElType != XsdType.dtr_enumerationItem
                        && ElType != XsdType.dtr_true_false && ElType != XsdType.dtr_yes_no)
                        _unit = (Unit)val;
                    break;
            }
            // The notification is raised under valName even when the unit was not stored.
            OnPropertyChanged(new PropertyChangedEventArgs(valName));
        }

        public IConcept ConceptRef
        {
            get
            {
                if (conceptRef == null)
                {
                    // The prefix is resolved to a namespace through the taxonomy's namespace
                    // manager, and the concept is looked up by qualified name. A null result is
                    // not cached, so the lookup repeats on the next read.
                    var prefix_nsm = _data.TaxonomyInfo.Taxonomy.NamsepaceManager.LookupNamespace(NamespacePrefix);
                    XmlQualifiedName qname = new XmlQualifiedName(NameForInstance, prefix_nsm);
                    conceptRef = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(qname);
                }
                return conceptRef;
            }
        }

        private IEnumItems _enumItemsCollection = null;

        public ObservableCollection<DomainElement> DomainElements => null;
        
        public Dictionary<string, string> EnumItems
        { get
            {
                // Enumeration items exist only for enumerationItem, enumerationSet and QNAME
                // concepts. The factory result is cached in _enumItemsCollection and shared with
                // EnumItemsDomains.
                if (ConceptRef != null && (ElType == XsdType.dtr_enumerationItem || ElType == XsdType.dtr_enumerationSet || ElType == XsdType.QNAME))
                {
                    if (_enumItemsCollection == null)
                        _enumItemsCollection = _data.EnumFactory.GetEnumItems(ConceptRef);
                    return _enumItemsCollection.EnumItems;
                }
                else
                    return EmptyEnumItemsCollection;
            }
        }

        public ObservableCollection<DomainElement> EnumItemsDomains
        {
            get
            {
                if (ConceptRef != null && (ElType == XsdType.dtr_enumerationItem || ElType == XsdType.dtr_enumerationSet || ElType == XsdType.QNAME))
                {
                    if (_enumItemsCollection == null)
                        _enumItemsCollection = _data.EnumFactory.GetEnumItems(ConceptRef);
                    return _enumItemsCollection.DomainElements;
                }
                else
                    return _data.EnumFactory.EmptyItemsCollection;
            }
        }

        DomainElement _enumItem = null;
        public DomainElement EnumItem
        {
            get => _enumItem;            
            set
            {
                // Assigning the same item again raises no notification.
                if (_enumItem == value)
                    return;
                _enumItem = value;
                OnPropertyChanged(new PropertyChangedEventArgs("EnumItem"));
            }
        }

        ObservableCollection<DomainElement> _selectedEnumItems;

        public ObservableCollection<DomainElement> SelectedEnumItems
        {
            get
            {
                if (_selectedEnumItems == null)
                {
                    // The collection is created on first read, with the change handler attached
                    // once.
                    _selectedEnumItems = new ObservableCollection<DomainElement>();
                    _selectedEnumItems.CollectionChanged += _selectedEnumItems_CollectionChanged;
                }
                return _selectedEnumItems;
            }
        }

        private void _selectedEnumItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        internal bool IsForStartOfPeriod(PackageModel package)
        {
            // True when the report date is the day before the current context period starts.
            // Example: a period starting on the first of a month matches a report date on the last
            // day of the previous month.
            if (ReportDate.HasValue && ReportDate.Value == package.CurrentContextPeriod.StartDate.AddDays(-1))
                return true;
            return false;
        }

        private TreeViewItem GetFirstTreeViewItem(TreeViewItem tvi)
        {
            var item = tvi;
            // Walks up the parents to the first item marked as a first-level element; returns null
            // if the chain ends without one.
            while (item != null && ! item.IsFirstLevelTreeElement)
                item = item.Parent;
            return item;
        }

        DecimalsUnitsParameters _decimalsUnitsParameters;

        public DecimalsUnitsParameters DecimalsUnitsParameters
        {
            get
            {
                if(_decimalsUnitsParameters == null)
                {
                    // Loaded once per FactValue from the package by the root item's Href; with no
                    // root, a null Href is passed.
                    _decimalsUnitsParameters = _data.Package.GetDecimalsUnitsParameters(RootViewTreeItem?.Href);
                }
                return _decimalsUnitsParameters;
            }
            private set
            {
                _decimalsUnitsParameters = value;
            }
        }

        public bool FactValueHasNonEmptyFields()
        {
            // A value counts as empty when it is null or its ToString is empty, so whitespace
            // counts as content. AdditionalValue is checked even when the package needs no
            // additional period.
            bool mainValueNotEmpty = Value.Value != null && !string.IsNullOrEmpty(Value.Value.ToString());
            bool additionalValueNotEmpty = false;
            additionalValueNotEmpty = AdditionalValue.Value != null && !string.IsNullOrEmpty(AdditionalValue.Value.ToString());
            bool pastValuesNotEmpty = false;
            foreach(var pastValue in PastValues)
                if (pastValue.Value.Value != null && !string.IsNullOrEmpty(pastValue.Value.Value.ToString()))
                    pastValuesNotEmpty = true;
            return mainValueNotEmpty || additionalValueNotEmpty || pastValuesNotEmpty;            
        }

    }
}
