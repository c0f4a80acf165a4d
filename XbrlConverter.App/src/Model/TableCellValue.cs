/*
 * Acts as the view model for one editable cell of an XBRL table. From the constraints of the X, Y
 * and Z axes, filtered by the tag selectors, it works out the concept, the period, the unit and
 * the dimensional context that the cell addresses. It then finds or creates the matching fact in
 * the shared XBRL instance and exposes the fact's value as display text and edit buffers. Reads
 * flow lazily: ConceptRef feeds PeriodRef, both feed ContextRef (GetScenario plus GetContext), the
 * context feeds InstanceFact through FindFact, and that feeds Value and UiValue. Edits flow back
 * through UiValue, ValidateProperty, the indexer and ValidateValue into the Value setter. The
 * Value setter creates or removes facts, pushes the change through ICellSyncService and broadcasts
 * TableCellValueChangedMessage. Most derived values are cached on first read, so constraints and
 * TagSelectors must be filled before any of these properties is read.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using XbrlConverter.App.Messages;
using XbrlConverter.App.UIDialogs.EnumSetDlg;
using XbrlConverter.Instance;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema;
using System.IO;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Serves both WPF-style validation interfaces. The string indexer is the IDataErrorInfo side,
    /// and _errorLookup feeds INotifyDataErrorInfo; ValidateProperty bridges them by running the
    /// indexer and storing its message. IEditableObject brackets a grid edit: it snapshots UiValue
    /// in BeginEdit and restores it on cancel or on a failed commit.
    /// </summary>
    public class TableCellValue : ObservableRecipient, ITableCellValue, ITableCell, IDataErrorInfo, IDisposable, ISyncValue, INotifyDataErrorInfo, IEditableObject
    {
        protected IXBRLConverterContext _ctx;
        protected IDataService _data;
        protected IDialogService _dialog;
        protected ICellSyncService _cellSync;
        /// <summary>
        /// When false, no TableCellValueChangedMessage is sent and the Value getter never sets
        /// IsActive. The cell then registers none of the handlers in OnActivated.
        /// </summary>
        protected bool _processMessages;
        /// <summary>
        /// Mirror of the fact's value. The Value getter overwrites it from InstanceFact on every
        /// read whenever a fact exists.
        /// </summary>
        private string _value = String.Empty;
        private IConcept _concept;
        private Period _period;
        private Context _context;
        /// <summary>
        /// FormatValue writes decimals into the fact only while this stays Decimals. CreateFact
        /// also emits a decimals attribute only in that mode.
        /// </summary>
        private FormatTypeEnum _formatType = FormatTypeEnum.Decimals;
        private string _tooltip = null;
        /// <summary>
        /// Null means "not computed yet". After the first read of ShowToolTip it holds the answer
        /// for the cell's lifetime.
        /// </summary>
        private bool? _showTooltip = null;
        /// <summary>
        /// Loaded from the enum factory on the first EnumItems read for an enumeration concept, and
        /// reused afterwards.
        /// </summary>
        private IEnumItems _enumItemsCollection = null;
        private DomainElement _enumItem = null;
        private ObservableCollection<DomainElement> _selectedEnumItems = null;
        /// <summary>
        /// The Value string for which the enum selection was last rebuilt.
        /// SetSelectedEnumItemByValue uses it to skip reparsing when Value has not changed.
        /// </summary>
        private string selectedEnumItemsIsSetForValue = null;

        /// <summary>
        /// When non-empty, constraint lookups prefer constraints whose tag is in this list, and
        /// fall back to untagged ones otherwise.
        /// </summary>
        private List<string> _tagSelectors = new();
        private List<constrainttype> _constraints = new();
        /// <summary>
        /// Per-axis constraint lists. GetConcept, GetPeriod, GetUnit and GetScenario scan them in
        /// X, Y, Z order.
        /// </summary>
        private List<constrainttype> _constraintsX = new();
        private List<constrainttype> _constraintsY = new();
        private List<constrainttype> _constraintsZ = new();


        // XBRLInstance.Fact предоставляющий значение данной ячейки
        private Fact _instanceFact = null;

        // Редактруемое значение
        private string _uiEditValue = null;

        // Редактруемое значение
        private string _uiDateEditValue = null;

        /// <summary>
        /// Cached display text. Null forces the UiValue getter to rebuild it from Value.
        /// </summary>
        private string _uiValue = null;

        /// <summary>
        /// Set by Dispose. Once set, ContextRef no longer builds a context and InstanceFact no
        /// longer searches for a fact.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// Internal editability flag. It is cleared when no concept is found, when the period
        /// constraints don't fit, when a Z header is required but unselected, or when the context
        /// is dimensionally invalid. While false, ConceptRef and PeriodRef stop recomputing.
        /// </summary>
        private bool _editable = true;


        /// <summary>
        /// Only stores the services. No concept, context or fact is resolved until a property is
        /// read.
        /// </summary>
        public TableCellValue(IXBRLConverterContext context, IDataService data, IDialogService dialog, ICellSyncService cellSync, bool processMessages = true)
        {
            _ctx = context;
            _data = data;
            _dialog = dialog;
            _cellSync = cellSync;
            _processMessages = processMessages;
        }


        /// <summary>
        /// Runs when IsActive turns true. In this class that happens from the Value getter once the
        /// cell holds a non-empty value and message processing is on.
        /// </summary>
        protected override void OnActivated()
        {
            // Register a message in some module
            WeakReferenceMessenger.Default.Register<TableCellValue, TableSearchCanceledMessage>(this, (r, m) =>
            {
                // Clears the search highlight of every active cell when a table search is
                // cancelled.
                r.FoundCellId = String.Empty;
            });

            // Register a message in some module
            WeakReferenceMessenger.Default.Register<TableCellValue, FootnoteEditedMessage>(this, (r, m) =>
            {
                // A footnote change can affect any cell. The cached comment text is dropped
                // between the two notifications so that the bound view re-reads it from the
                // footnote link.
                r.OnPropertyChanged(nameof(r.HasComments));
                r.commentText = null;
                r.OnPropertyChanged(nameof(r.CommentText));
            });

            // Register a message in some module
            WeakReferenceMessenger.Default.Register<TableCellValue, FootnoteDeletedMessage>(this, (r, m) =>
            {
                r.OnPropertyChanged(nameof(r.HasComments));
                r.commentText = null;
                r.OnPropertyChanged(nameof(r.CommentText));
            });

            // Register a message in some module
            WeakReferenceMessenger.Default.Register<TableCellValue, DecimalsUnitsChangedMessage>(this, (r, m) =>
            {
                // Clears the cached decimals, the parameter set and the unit. The next reads of
                // FormatValue, DecimalsUnitsParameters and UnitRef then go back to the package.
                r._formatValue = null;
                r.DecimalsUnitsParameters = null;
                r._unit = null;
            });
        }

        protected override void OnDeactivated()
        {
            // Drops every messenger registration of this cell.
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        /// <summary>
        /// Chooses the default decimals from the table's DecimalsUnitsParameters by the concept's
        /// data type. Shares reuse the integer setting, and any other type yields 0. For example, a
        /// monetary concept with DecimalsMonetary of -3 gets -3.
        /// </summary>
        private int GetDefDecimals()
        {
            switch (DecimalsUnitsManager.GetDataType(ConceptRef.Type))
            {
                case DecimalsUnitsManager.DataType.Integer: return DecimalsUnitsParameters.DecimalsInteger;
                case DecimalsUnitsManager.DataType.Monetary: return DecimalsUnitsParameters.DecimalsMonetary;
                case DecimalsUnitsManager.DataType.Pure: return DecimalsUnitsParameters.DecimalsPure;
                case DecimalsUnitsManager.DataType.Shares: return DecimalsUnitsParameters.DecimalsInteger;
                default: return 0;
            }
        }

        public FormatTypeEnum FormatType
        {
            get
            {
                return _formatType;
            }
            set
            {
                _formatType = value;
            }
        }

        int? _formatValue = null;
        public int FormatValue
        {
            get
            {
                // An existing fact always wins over the cache. A Decimals attribute that fails to
                // parse, such as null, stores 0.
                if (InstanceFact != null)
                {
                    int.TryParse(InstanceFact.Decimals, out int val);
                    _formatValue = val;
                }
                // With no fact, the type default is computed once and kept until the
                // DecimalsUnitsChangedMessage handler clears it.
                if (!_formatValue.HasValue)
                    _formatValue = GetDefDecimals();
                return _formatValue.Value;
            }
            set
            {
                // The new value is always cached. The fact is updated, synced to the other cells
                // and announced only in Decimals mode.
                _formatValue = value;
                if (InstanceFact != null && FormatType == FormatTypeEnum.Decimals)
                {
                    InstanceFact.Decimals = _formatValue.ToString();
                    _cellSync.SyncValue(this);
                    if(_processMessages)
                        WeakReferenceMessenger.Default.Send(new TableCellValueChangedMessage(this));
                }
            }
        }

        /// <summary>
        /// Remembers that GetUnit found nothing, because a null _unitConstraint alone cannot tell
        /// "not looked up" from "no constraint".
        /// </summary>
        bool _unitConstraintEmpty = false;
        Unit _unitConstraint = null;
        public Unit UnitConstraint
        {
            get
            {
                // The constraint lookup runs at most once per cell unless the setter or Dispose
                // resets the field.
                if (!_unitConstraintEmpty && _unitConstraint == null)
                {
                    _unitConstraint = GetUnit();
                    if (_unitConstraint == null)
                        _unitConstraintEmpty = true;
                }
                return _unitConstraint;
            }
            set => _unitConstraint = value;
        }

        Unit _unit = null;
        public Unit UnitRef
        {
            get
            {
                // A unit fixed by the table constraints overrides both the fact's unit and any
                // default.
                if (UnitConstraint != null)
                    return UnitConstraint;
                // A fact's unit replaces the cached one on every read.
                if (InstanceFact != null)
                    _unit = InstanceFact.Unit;
                if (_unit == null)
                {
                    // With no fact and no cache, monetary concepts take the table's unit setting,
                    // then the package default unit. Other types ask the package for a unit by
                    // element type.
                    if (ElType == TaxonomyReader.XsdType.Monetary)
                    {
                        _unit = DecimalsUnitsParameters.Unit;
                        if (_unit == null)
                            _unit = _data.Package.DefaultUnit;
                    }
                    else
                    {
                        _unit = _data.Package.GetUnit(ElType);
                    }
                }
                // Even when a cached or resolved unit is null, one more lookup by element type is
                // made before returning.
                return _unit ?? _data.Package.GetUnit(ElType);
            }
            set
            {
                // When the table constraints fix a unit, assignments are ignored.
                if (UnitConstraint != null)
                    return;
                _unit = value;
                if (InstanceFact != null)
                {
                    // The unit is registered in the package before the fact points to it, so the
                    // written instance declares it.
                    _data.Package.AddUnit(_unit);
                    InstanceFact.Unit = _unit;
                    _cellSync.SyncValue(this);
                    if (_processMessages)
                        WeakReferenceMessenger.Default.Send(new TableCellValueChangedMessage(this));
                }
            }
        }

        public List<string> TagSelectors { get => _tagSelectors; set => _tagSelectors = value; }
        public List<constrainttype> Constraints { get => _constraints; set => _constraints = value; }
        public List<constrainttype> ConstraintsX { get => _constraintsX; set => _constraintsX = value; }
        public List<constrainttype> ConstraintsY { get => _constraintsY; set => _constraintsY = value; }
        public List<constrainttype> ConstraintsZ { get => _constraintsZ; set => _constraintsZ = value; }


        public IConcept ConceptRef
        {
            get
            {
                // Resolved once. If GetConcept finds nothing it clears _editable, so later reads
                // return null without retrying.
                if (_concept == null && _editable)
                {
                    _concept = GetConcept();
                }
                return _concept;
            }
        }

        public Period PeriodRef
        {
            get
            {
                // Forces concept resolution first, because GetPeriod reads ConceptRef.PeriodType
                // and a missing concept has already cleared _editable.
                _ = ConceptRef;
                // Unlike the concept, the period is recomputed on every read while the cell is
                // editable. Otherwise the last computed period is returned.
                if (_editable)
                {
                    _period = GetPeriod();
                }
                return _period;
            }
        }

        // Возвращает активный ContextRef, либо создает новый, или присоединяется к существующему
        public Context ContextRef
        {
            get
            {
                // The concept is resolved first, since GetContext needs PeriodRef, which depends
                // on ConceptRef.
                _ = ConceptRef;
                // The context is built only once, and the cell registers with the sync service at
                // that moment so that later value changes in sibling cells reach it.
                if (!isDisposed && _editable && _context == null)
                {
                    _context = GetContext();
                    _cellSync.RegisterCell(this);
                }
                return _context;
            }
            set
            {
                _context = value;
                // Also replaces the context reported through ISyncValue.XBRLInstanceContext.
                xbrlInstanceContext = _context;
            }
        }

        public static TaxonomyReader.XsdType GetLegacyElType(XmlQualifiedName xbrlitype)
        {
            // Maps a concept's XML type to an XsdType. The three extensible-enumeration forms are
            // matched by local name plus namespace before anything else, because their local names
            // collide across namespace versions.
            TaxonomyReader.XsdType xsdType = TaxonomyReader.XsdType.NotFound;
            if (xbrlitype != null)
            {
                if ("enumerationItemType" == xbrlitype?.Name && "http://xbrl.org/2014/extensible-enumerations" == xbrlitype?.Namespace) // Enum1
                    return TaxonomyReader.XsdType.EnumerationItemType;
                if ("enumerationItemType" == xbrlitype?.Name && "http://xbrl.org/2020/extensible-enumerations-2.0" == xbrlitype?.Namespace) // Enum2
                    return TaxonomyReader.XsdType.EnumerationItemType2;
                if ("enumerationSetItemType" == xbrlitype?.Name && "http://xbrl.org/2020/extensible-enumerations-2.0" == xbrlitype?.Namespace) // Enum2Set
                    return TaxonomyReader.XsdType.EnumerationSetItemType2;

                // Otherwise the local name is parsed as an XsdType member name, case-sensitively.
                // Only names that don't match a member reach the two switches below.
                if (xbrlitype != null && Enum.TryParse(xbrlitype.Name, out xsdType))
                    return xsdType;

                // The textual item types, such as text blocks, escaped and XML content, are edited
                // as plain strings.
                switch (xbrlitype.Name)
                {
                    case "domainItemType": // стр. кода для dtr-types-base
                    case "escapedItemType":
                    case "xmlItemType":
                    case "xmlNodesItemType":
                    case "textBlockItemType": return TaxonomyReader.XsdType.String; // стр. кода для dtr-types-base
                }

                // Percent keeps its own kind. The physical-quantity and per-share types are
                // treated as plain decimals, for example areaItemType yields Decimal unless
                // XsdType has a member of that exact name.
                switch (xbrlitype.Name)
                {
                    case "percentItemType": return TaxonomyReader.XsdType.Percent;
                    case "perShareItemType":
                    case "areaItemType":
                    case "massItemType":
                    case "volumeItemType":
                    case "weightItemType":
                    case "energyItemType":
                    case "lengthItemType":
                    case "memoryItemType":
                    case "powerItemType": return TaxonomyReader.XsdType.Decimal;
                }
            }
            // A null type or an unrecognised name yields NotFound, which ValidateValue treats as
            // unknown, apart from timeItemType.
            return TaxonomyReader.XsdType.NotFound;
        }

        /// <summary>
        /// Gives "" when there is no concept and null when the concept has no restrictions.
        /// </summary>
        private string GetTooltip()
        {
            string result = "";
            if (ConceptRef != null)
            {
                result = ConceptRef.Restrictions?.Info;
            }
            return result;
        }


        public string RestrictionsInfo
        {
            get => ConceptRef?.Restrictions?.Info;
        }

        public string ToolTip
        {
            get
            {
                // Cached. Because the cache test is a null check, a null result is recomputed on
                // the next read.
                return _tooltip ?? (_tooltip = GetTooltip());
            }
        }

        public bool ShowToolTip
        {
            get
            {
                if (_showTooltip.HasValue)
                    return _showTooltip.Value;
                // The decision is made once, from whether the restriction info holds any non-blank
                // text.
                _showTooltip = !string.IsNullOrWhiteSpace(ToolTip);
                return _showTooltip.Value;
            }
        }

        public ObservableCollection<DomainElement> EnumItems
        {
            get
            {
                // Only the three enumeration kinds load real items. Every other type, and a cell
                // without a concept, gets the factory's shared empty collection.
                if (ConceptRef != null)
                {
                    if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2 || ElType == TaxonomyReader.XsdType.EnumerationSetItemType2)
                    {
                        if (_enumItemsCollection == null)
                        {
                            _enumItemsCollection = _data.EnumFactory.GetEnumItems(ConceptRef);
                        }
                        return _enumItemsCollection.DomainElements;
                    }
                }
                return _data.EnumFactory.EmptyItemsCollection;
            }
        }

        public DomainElement EnumItem
        {
            get => _enumItem;
            set
            {
                // Reference equality guard, so re-selecting the same element does not re-run
                // validation.
                if (_enumItem == value)
                    return;
                _enumItem = value;
                // Validation runs before the change notification. Through ValidateEnumValue it
                // writes the element's Qname into Value, so the fact is updated here.
                ValidateProperty(nameof(EnumItem));
                OnPropertyChanged(nameof(EnumItem));
            }
        }

        public ObservableCollection<DomainElement> SelectedEnumItems
        {
            get
            {
                // Created lazily. SyncValue resets it to null so that a fresh collection is built.
                if (_selectedEnumItems == null)
                {
                    _selectedEnumItems = new ObservableCollection<DomainElement>();
                }
                return _selectedEnumItems;
            }
        }

        /// <summary>
        /// Maps incoming elements to the instances in EnumItems by Qname, so that selection state
        /// refers to the list shown in the UI. Unknown Qnames and duplicates are skipped.
        /// </summary>
        public void SetSelectedEnumItems(IList<DomainElement> enumItems)
        {
            SelectedEnumItems.Clear();
            foreach (DomainElement val in enumItems)
            {
                var enumItem = EnumItems.FirstOrDefault(p => p.Qname == val.Qname);
                if (enumItem != null && !SelectedEnumItems.Contains(enumItem))
                    SelectedEnumItems.Add(enumItem);
            }
            // The stored value is the space-separated list of Qnames in ordinal order; for
            // example, b:Y and a:X give "a:X b:Y". No selection clears Value, which removes the
            // fact.
            if (SelectedEnumItems.Count > 0)
                Value = SelectedEnumItems.OrderBy(p => p.Qname, StringComparer.Ordinal).Select(p => p.Qname).Aggregate<string>((current, next) => current + " " + next).TrimStart();
            else
                Value = string.Empty;
        }

        private void SetSelectedEnumItemByValue()
        {
            // Runs only when a fact backs the cell. Without one, the selection is left as it is.
            if (InstanceFact != null)
            {
                // Skips the rebuild when the selection was already derived from this exact Value
                // string.
                if (selectedEnumItemsIsSetForValue != Value)
                {
                    // A single enumeration value is the Qname of one element. No match sets
                    // EnumItem to null.
                    if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2)
                    {
                        EnumItem = EnumItems.FirstOrDefault(p => p.Qname == Value);
                    }
                    // A set value is a space-separated Qname list. Each token is matched against
                    // EnumItems, and unknown or repeated tokens are dropped.
                    if (ElType == TaxonomyReader.XsdType.EnumerationSetItemType2)
                    {
                        SelectedEnumItems.Clear();
                        if (Value != null)
                        {
                            var items = Value.Split(' ');
                            foreach (var item in items)
                            {
                                var enumItem = EnumItems.FirstOrDefault(p => p.Qname == item);
                                if (enumItem != null && !SelectedEnumItems.Contains(enumItem))
                                    SelectedEnumItems.Add(enumItem);
                            }
                        }
                    }
                }
                // Recorded even for non-enum cells, so the comparison above stays cheap on
                // repeated reads.
                selectedEnumItemsIsSetForValue = Value;
            }
        }

        /// <summary>
        /// Rebuilds the display text from the stored value. It shows the label for a single enum
        /// and the comma-joined labels for a set, adds group separators for numeric kinds, and uses
        /// the raw text otherwise.
        /// </summary>
        private void SetUiValue()
        {
            SetSelectedEnumItemByValue();
            string uiValue = null;
            if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2)
            {
                uiValue = EnumItem?.Label;
            }
            else
            if (ElType == TaxonomyReader.XsdType.EnumerationSetItemType2)
            {
                string val = string.Empty;
                // Labels are sorted before joining; for example, "Beta" and "Alpha" display as
                // "Alpha, Beta".
                if (SelectedEnumItems.Count > 0)
                    val = SelectedEnumItems.Select(p => p.Label).OrderBy(p => p).Aggregate<string>((current, next) => current.Trim() + ", " + next).TrimStart(',', ' ');
                uiValue = val;
            }
            else
            if (ElType == TaxonomyReader.XsdType.Decimal ||
            ElType == TaxonomyReader.XsdType.Monetary ||
            ElType == TaxonomyReader.XsdType.Pure ||
            ElType == TaxonomyReader.XsdType.Percent ||
            ElType == TaxonomyReader.XsdType.Shares ||
            ElType == TaxonomyReader.XsdType.Integer)
            {
                // Reads the _value field directly, without refreshing it from the fact. A null
                // value leaves the display null.
                if (_value != null)
                {
                    uiValue = Utility.FormatAsNumberWithGroupSeparators(_value);
                }
            }
            else
            {
                uiValue = _value;
            }
            // Only the cache is updated here. Callers raise the UiValue notification themselves.
            if (_uiValue != uiValue)
            {
                _uiValue = uiValue;
            }
        }

        public Fact InstanceFact
        {
            get
            {
                // The lookup runs only while no fact is cached. Reading ContextRef here may build
                // the context and register the cell. A null result isn't cached, so the search
                // repeats on each read until a fact exists.
                if (_instanceFact == null && ContextRef != null && !isDisposed)
                {
                    _instanceFact = FindFact();
                    if (_instanceFact != null)
                    {
                        SetUiValue();
                    }
                }
                return _instanceFact;
            }
            set
            {
                // The display text is rebuilt right away. The context follows the fact, and
                // clearing the fact also clears _context, so the next ContextRef read rebuilds it
                // and registers the cell again.
                _instanceFact = value;
                SetUiValue();
                if (_instanceFact != null)
                {
                    _context = _instanceFact.Context;
                }
                else
                {
                    _context = null;
                }
            }
        }


        public string UiEditValue
        {
            // Edit buffer for numeric cells. BeginEdit fills it, and EndEdit commits it through
            // UiValue.
            get
            {
                return _uiEditValue;
            }
            set
            {
                // Each assignment is validated by ValidateUiEditValue. That method only checks the
                // text and never writes Value.
                _uiEditValue = value;
                ValidateProperty(nameof(UiEditValue));
                OnPropertyChanged(nameof(UiEditValue));
            }
        }

        public string UiDateEditValue
        {
            get
            {
                // Edit buffer for date cells, used by the date picker between BeginEdit and
                // EndEdit.
                return _uiDateEditValue;
            }
            set
            {
                // Unlike the numeric buffer, validating this one writes Value when the date
                // parses, so the fact changes while the user is still editing.
                _uiDateEditValue = value;
                ValidateProperty(nameof(UiDateEditValue));
                OnPropertyChanged(nameof(UiDateEditValue));
            }
        }

        public string UiValue
        {
            get
            {
                // With Z headers present but none selected, or with the cell not editable, the
                // cell shows nothing. _editable is switched off for good in this case.
                if (_ctx.ZHeadersCount > 0 && _ctx.SelectedZHeaders == null || !Editable)
                {
                    _editable = false;
                    return string.Empty;
                }
                // Enumeration cells rebuild their labels on every read, because the enum selection
                // may have changed under them.
                if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2 || ElType == TaxonomyReader.XsdType.EnumerationSetItemType2)
                {
                    SetUiValue();
                }
                else
                if (IsGroupNumberSeparatorsRequired && _uiValue == null && !string.IsNullOrEmpty(Value))
                {
                    _uiValue = Utility.FormatAsNumberWithGroupSeparators(Value);
                }

                // For all other cases the raw Value becomes the cache; for example, a string cell
                // holding "abc" shows "abc".
                return _uiValue ?? (_uiValue = Value);
            }
            set
            {
                // Assigning the current display text does nothing, which avoids validation loops
                // when the view echoes the value back.
                if (_uiValue == value)
                    return;
                // For a single enumeration, the typed text is matched to an element by trimmed
                // label. Its Qname, or an empty value when nothing matches, goes straight into
                // Value.
                if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2)
                {
                    EnumItem = EnumItems.FirstOrDefault(p => p.Label == value?.Trim());
                    if (EnumItem != null)
                    {
                        Value = EnumItem.Qname;
                    }
                    else
                    {
                        Value = string.Empty;
                    }
                }
                else
                if (ElType == TaxonomyReader.XsdType.EnumerationSetItemType2)
                {
                    // For a set, the text is split on commas (labels that contain commas are kept
                    // whole by SplitEnum2UIValues). The labels are mapped to elements and stored
                    // as sorted Qnames, exactly as SetSelectedEnumItems does.
                    SelectedEnumItems.Clear();
                    foreach (var textEnumItem in SplitEnum2UIValues(value, EnumItems))
                    {
                        var enumItem = EnumItems.FirstOrDefault(p => p.Label == textEnumItem.Trim());
                        if (enumItem != null && !SelectedEnumItems.Contains(enumItem))
                            SelectedEnumItems.Add(enumItem);
                    }
                    if (SelectedEnumItems.Count > 0)
                        Value = SelectedEnumItems.OrderBy(p => p.Qname, StringComparer.Ordinal).Select(p => p.Qname).Aggregate<string>((current, next) => current + " " + next).TrimStart();
                    else
                        Value = string.Empty;
                }
                else
                if (IsGroupNumberSeparatorsRequired)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        _uiValue = Utility.FormatAsNumberWithGroupSeparators(value);
                    }
                    else
                    {
                        _uiValue = value;
                    }
                }
                else
                {
                    _uiValue = value;
                }
                // For non-enum types this validation is what writes Value. The indexer calls
                // ValidateValue, which parses _uiValue and assigns the normalised text.
                ValidateProperty(nameof(UiValue));
                OnPropertyChanged(nameof(UiValue));

            }
        }

        public string Value
        {
            get
            {
                // The fact's value always overrides the cached field.
                if (InstanceFact != null)
                    _value = InstanceFact.Value;
                // A non-empty value activates the cell (running OnActivated) when message
                // processing is on.
                if (!string.IsNullOrEmpty(_value) && _processMessages && !IsActive)
                    IsActive = true;
                return _value;
            }
            set
            {
                // An unchanged value skips all side effects, including sync and messages.
                if (_value == value)
                {
                    return;
                }
                // A blank value removes the existing fact. Its footnote links are dropped first,
                // then the fact leaves the instance, the cell and its siblings are synced, and
                // listeners are told. A blank value with no fact goes on below and is stored in a
                // new fact.
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (InstanceFact != null)
                    {
                        _value = string.Empty;
                        _uiValue = string.Empty;
                        FootnoteUtility.UnlinkAllFootNotes(_ctx.XBRLInstance, InstanceFact);
                        _ctx.XBRLInstance.Facts.Remove(InstanceFact);
                        InstanceFact = null;
                        _cellSync.SyncValue(this);
                        if(_processMessages)
                            WeakReferenceMessenger.Default.Send(new TableCellValueChangedMessage(this));
                        if (_processMessages && !IsActive)
                            IsActive = true;
                        OnPropertyChanged(nameof(UiValue));
                        OnPropertyChanged(nameof(Value));
                        return;
                    }
                }
                // _value must be set before CreateFact, because CreateFact reads Value to fill the
                // new fact.
                _value = value;
                if (InstanceFact == null)
                {
                    InstanceFact = CreateFact(); // создает новый fact
                }
                // Writing a value deactivates the cell, which unregisters its messenger handlers
                // through OnDeactivated.
                if (_processMessages && IsActive)
                {
                    IsActive = false;
                }
                InstanceFact.Value = value;
                SetUiValue();
                // For a 2014-style enumeration, the prefix of the stored Qname must be declared in
                // the instance. It is looked up in the taxonomy namespace manager when missing. A
                // colon at index 0 or 1 is ignored by the check, so one-letter prefixes are not
                // declared here.
                if (ElType == TaxonomyReader.XsdType.EnumerationItemType)
                {
                    if (InstanceFact.Value.IndexOf(":") > 1)
                    {
                        string qname = InstanceFact.Value.GetPrefix();
                        if (!_ctx.XBRLInstance.Namespaces.HasNamespace(qname))
                        {
                            string ns = _data.TaxonomyInfo.Taxonomy.NamespaceManager.LookupNamespace(qname);
                            _ctx.XBRLInstance.Namespaces.AddNamespace(qname, ns);
                        }
                    }
                }
                else
                if (IsGroupNumberSeparatorsRequired && !string.IsNullOrEmpty(_value))
                {
                    _uiValue = Utility.FormatAsNumberWithGroupSeparators(_value);
                }

                // Sibling cells showing the same fact are refreshed first, then listeners are
                // told, then the bindings of this cell.
                _cellSync.SyncValue(this);
                if (_processMessages)
                {
                    WeakReferenceMessenger.Default.Send(new TableCellValueChangedMessage(this));
                }
                OnPropertyChanged(nameof(UiValue));
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Creates a fact in the given instance. The concept namespace gets a prefix, found or
        /// newly added in the taxonomy's namespace manager, and is declared in the instance. The
        /// context is added to the instance and the object returned by Contexts.Add becomes
        /// ContextRef. The fact's name is the prefix plus the local name of ConceptRef. A null
        /// factId is passed through to instance.AddFact.
        /// </summary>
        public Fact AddFact(XbrlConverter.Instance.Instance instance, IConcept concept, string factId, string factValue, Context itemContext, string decimalVal, string precisionVal, string unitRef)
        {
            string conceptNamespace = concept.Qname.Namespace;
            string conceptPrefix = Utility.FindOrAddPrefix(_data.TaxonomyInfo.Taxonomy.NamespaceManager, concept.Qname.Namespace);
            string conceptName = ConceptRef.Qname.Name;
            if (!instance.Namespaces.HasNamespace(conceptPrefix))
            {
                instance.Namespaces.AddNamespace(conceptPrefix, conceptNamespace);
            }
            Context Ctx = instance.Contexts.Add(itemContext);
            ContextRef = Ctx;
            return instance.AddFact(Ctx, conceptPrefix + ":" + conceptName, unitRef, decimalVal, precisionVal, factValue, factId);
        }


        /// <summary>
        /// Builds the fact for this cell. Numeric kinds get a decimals attribute in Decimals mode,
        /// and precision is never filled. A unit required by the table constraints is added to the
        /// package if the instance lacks it. The unit reference is the measure of UnitRef, or an
        /// empty string when there is none.
        /// </summary>
        private Fact CreateFact()
        {
            string decimalVal = null;
            string precisionVal = null;
            if (ElType == TaxonomyReader.XsdType.Decimal ||
                ElType == TaxonomyReader.XsdType.Monetary ||
                ElType == TaxonomyReader.XsdType.Pure ||
                ElType == TaxonomyReader.XsdType.Shares ||
                ElType == TaxonomyReader.XsdType.Percent ||
                ElType == TaxonomyReader.XsdType.Integer)
            {
                if (FormatType == FormatTypeEnum.Decimals)
                {
                    // Written with the invariant culture; for example, a FormatValue of -3 becomes
                    // "-3".
                    decimalVal = Convert.ToString(FormatValue, CultureInfo.InvariantCulture);
                }
            }
            if (UnitConstraint != null && !_ctx.XBRLInstance.Units.Contains(UnitConstraint))
                _data.Package.AddUnit(UnitConstraint);
            return AddFact(_ctx.XBRLInstance, ConceptRef, null, Value, ContextRef, decimalVal, precisionVal, UnitRef == null ? "" : UnitRef.Measure);
        }


        private Fact FindFact()
        {
            // A non-editable cell never binds to a fact, even if one exists in the instance.
            if (!Editable)
                return null;

            string conceptPrefix = Utility.FindOrAddPrefix(_data.TaxonomyInfo.Taxonomy.NamespaceManager,
                ConceptRef.Qname.Namespace);

            // Facts are matched by concept Qname and context id. A context without an id skips the
            // search and returns null.
            string contextRef = ContextRef.Id;

            Fact result = null;
            if (!string.IsNullOrEmpty(contextRef))
            {

                var facts = _ctx.XBRLInstance?.GetFactByQName(ConceptRef.Qname, contextRef);
                // When the table fixes a unit, only a fact with an equal unit counts. Otherwise
                // the first fact for the concept and context is taken.
                if (UnitConstraint != null)
                    result = facts?.FirstOrDefault(p => p.Unit.Equals(UnitConstraint));
                else
                    result = facts?.FirstOrDefault();
            }
            // Runs whether or not a fact was found, so every lookup also refreshes Editable.
            CheckFact();
            return result;
        }

        protected virtual bool CheckFact()
        {
            // Each failing rule sets Editable to false, which also raises Editable and
            // CellValueEditable change notifications. The rules are: the cell is already not
            // editable, a Z header is required but none is selected, or the concept is not
            // dimensionally valid with the dimension members of the context according to the
            // taxonomy's primary items.
            if (!Editable)
            {
                Editable = false;
                return false;
            }
            if (_ctx.ZHeadersCount > 0 && _ctx.SelectedZHeaders == null)
            {
                Editable = false;
                return false;
            }
            if (!_data.TaxonomyInfo.Taxonomy.Dimensions.PrimaryItems.CheckDimensionalyValid(ConceptRef, Utility.GetMembersFromContext(ContextRef)))
            {
                Editable = false;
                return false;
            }
            // Reached only when every check passes, so it re-confirms editability and notifies the
            // view.
            Editable = true;
            return true;
        }


        public bool CanChangeDecimals
        {
            get
            {
                // Decimals can be set only for the six numeric kinds, the same set that gets group
                // separators.
                if (ElType == TaxonomyReader.XsdType.Decimal ||
            ElType == TaxonomyReader.XsdType.Monetary ||
            ElType == TaxonomyReader.XsdType.Pure ||
            ElType == TaxonomyReader.XsdType.Percent ||
            ElType == TaxonomyReader.XsdType.Shares ||
            ElType == TaxonomyReader.XsdType.Integer)
                {
                    return true;
                }
                return false;
            }
        }

        public string Error
        {
            // Entity-level errors are never reported. Errors exist only per property, through the
            // indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // Validation entry point for all edited properties. For EnumItem, UiDateEditValue
                // and UiValue it also writes Value when the input is acceptable, so reading the
                // indexer changes data.
                string result = string.Empty;
                switch (columnName)
                {
                    case nameof(EnumItem):
                        // After a valid enum choice the display text is rebuilt, so the label
                        // matches the stored Qname.
                        result += ValidateEnumValue();
                        if (string.IsNullOrWhiteSpace(result))
                            SetUiValue();
                        break;
                    case nameof(UiEditValue):
                        result += ValidateUiEditValue();
                        break;
                    case nameof(UiDateEditValue):
                        result += ValidateUiDateEditValue();
                        break;
                    case nameof(UiValue):
                        // Concept restrictions are checked on the display text only for
                        // non-numeric, non-blank input. Numeric input is checked against
                        // restrictions on its normalised form in ValidateUiEditValue.
                        if (!(ElType == TaxonomyReader.XsdType.Decimal ||
                        ElType == TaxonomyReader.XsdType.Monetary ||
                        ElType == TaxonomyReader.XsdType.Pure ||
                        ElType == TaxonomyReader.XsdType.Percent ||
                        ElType == TaxonomyReader.XsdType.Shares ||
                        ElType == TaxonomyReader.XsdType.Integer ||
                        string.IsNullOrWhiteSpace(_uiValue)))
                        {
                            // A failed restriction returns the restriction's message and skips
                            // ValidateValue, so Value stays unchanged.
                            if (ConceptRef?.Restrictions != null && !(ConceptRef?.Restrictions?.Check(_uiValue) == true))
                            {
                                result = ConceptRef?.Restrictions?.ErrorInfo;
                                break;
                            }
                        }
                        // Converts the display text and writes Value. Any parse error message is
                        // appended to the result.
                        result += ValidateValue();
                        break;
                }
                return result;
            }
        }

        private string ValidateEnumValue()
        {
            string result = string.Empty;
            // An unknown element type rejects any enum choice. Non-enum, known types return no
            // error and leave Value alone.
            if (ElType == TaxonomyReader.XsdType.NotFound)
            {
                result = "Неизвестный тип элемента, ввод значений недопустим";
            }
            else
            if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2)
            {
                // A chosen element must belong to the current EnumItems list, compared by
                // reference. A null choice clears the value, which removes the fact.
                if (EnumItem != null)
                {
                    if (EnumItems.Contains(EnumItem))
                        Value = EnumItem.Qname;
                    else
                        result = $"Недопустимое значение списка: {EnumItem.Label} ({EnumItem.Qname})";
                }
                else
                    Value = string.Empty;
            }

            return result;
        }


        /// <summary>
        /// Splits comma-joined labels back into single labels. A plain split would break labels
        /// that themselves contain commas, so before splitting, the commas inside each such label
        /// are replaced with a null character. Longer labels go first, so a shorter label contained
        /// in a longer one doesn't claim its text. For example, with labels "A, B" and "C", the
        /// input "A, B, C" becomes "A\0 B, C" and yields "A, B" and "C". A null input yields one
        /// empty string.
        /// </summary>
        public IEnumerable<string> SplitEnum2UIValues(string uiValue, ICollection<DomainElement> enumItems)
        {
            var itemsWithComma = enumItems.Where(p => p.Label?.Contains(",") ?? false)
                .OrderByDescending(p => p.Label.Length);
            string result = uiValue ?? string.Empty;
            if (itemsWithComma.Any())
            {
                foreach (var item in itemsWithComma)
                {
                    result = result.Replace(item.Label, item.Label?.Replace(',', '\0'));
                }
            }

            return result.Split(',').Select(p => p.Replace('\0', ',').Trim());
        }

        private string ValidateUiEditValue()
        {
            string result = string.Empty;
            // An empty buffer is valid and is left for ValidateValue to treat as a clear.
            if (string.IsNullOrEmpty(_uiEditValue))
                return result;
            if (
                ElType == TaxonomyReader.XsdType.Decimal ||
                ElType == TaxonomyReader.XsdType.Monetary ||
                ElType == TaxonomyReader.XsdType.Pure ||
                ElType == TaxonomyReader.XsdType.Shares ||
                ElType == TaxonomyReader.XsdType.Percent
                )
            {

                // Decimal input may use a comma or a dot as the separator, and spaces or
                // non-breaking spaces as group separators; for example, "1 234,5" becomes
                // "1234.5". A leading bare dot, such as ".5" or "-.5", is rejected even though
                // decimal parsing would accept it.
                string s1 = _uiEditValue?.Replace(",", ".")?.Replace(" ", "")?.Replace('\u00A0'.ToString(), "") ?? "";
                
                if (!s1.StartsWith(".") && !s1.StartsWith("-.") && !s1.StartsWith("+.") && decimal.TryParse(s1, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal dValue))
                {
                    // Restrictions see the normalised text, so limits apply to "1234.5" rather
                    // than to the grouped display form.
                    if (ConceptRef?.Restrictions != null && !(ConceptRef?.Restrictions?.Check(s1) == true))
                    {
                        result = ConceptRef?.Restrictions?.ErrorInfo;
                    }
                }
                else
                    result = "Не удалось преобразовать введенное значение в число " + _uiEditValue;

            }
            else
            if (ElType == TaxonomyReader.XsdType.Integer)
            {

                // Integer input only loses spaces. Commas are kept, and long parsing without a
                // culture argument rejects them, so "1,000" fails.
                var str = _uiEditValue?.Replace(" ", "")?.Replace('\u00A0'.ToString(), "");
                if (long.TryParse(str, out long lValue))
                {
                    if (ConceptRef?.Restrictions != null && !(ConceptRef?.Restrictions?.Check(str) == true))
                    {
                        result = ConceptRef?.Restrictions?.ErrorInfo;
                    }
                }
                else
                    result = "Не удалось преобразовать введенное значение в целое число " + _uiEditValue;
            }
            return result;
        }

        private string ValidateUiDateEditValue()
        {
            string result = string.Empty;
            // An empty buffer is accepted without change.
            if (string.IsNullOrEmpty(_uiDateEditValue))
                return result;

            // Only date-typed concepts are checked. For any other type the buffer is accepted as
            // is.
            if (
                ElType == TaxonomyReader.XsdType.DateTime // элементы типа дата
            )
            {

                // A non-empty, whitespace-only buffer clears the stored value.
                if (string.IsNullOrWhiteSpace(_uiDateEditValue))
                {
                    Value = string.Empty;
                    return result;
                }


                // Accepts ISO order or day-first order with dot, slash, dash or comma separators,
                // parsed with the invariant culture.
                if (DateTime.TryParseExact(_uiDateEditValue,
                    new string[] {
                    "yyyy-MM-dd",
                    "dd.MM.yyyy",
                    "dd/MM/yyyy",
                    "dd-MM-yyyy",
                    "dd,MM,yyyy"
                    }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
                {
                    // Restrictions are checked against the raw typed text, before it is
                    // reformatted.
                    if (ConceptRef?.Restrictions != null && !(ConceptRef?.Restrictions?.Check(_uiDateEditValue) == true))
                    {
                        result = ConceptRef?.Restrictions?.ErrorInfo;
                        return result;
                    }

                    // Every accepted form is stored in yyyy-MM-dd order; for example, dd.MM.yyyy
                    // input is rewritten as yyyy-MM-dd.
                    Value = val.ToString("yyyy-MM-dd");

                }
                else
                    result = "Не удалось преобразовать в дату введенное значение " + _uiDateEditValue;

            }


            return result;
        }



        private string ValidateValue()
        {
            string result = string.Empty;

            // Values over 4000 characters are rejected, except for text-block concepts and string
            // concepts of one dictionary namespace. The conversion below still runs, and a later
            // parse error replaces this message.
            if (!"textBlockItemType".Equals(ConceptRef?.Type.Name))
                if (!("stringItemType".Equals(ConceptRef?.Type.Name) && "http://www.cbr.ru/xbrl/bfo/dict".Equals(ConceptRef?.Qname.Namespace)))
                    if (_uiValue?.Length > 4000)
                        result = "Значение превышает допустимую длину в 4000 символов";


            // Blank display text clears Value, which removes any existing fact.
            if (string.IsNullOrWhiteSpace(_uiValue))
            {
                Value = string.Empty;
            }
            else
            if (ElType == TaxonomyReader.XsdType.NotFound)
            {
                // Among unknown types, only time concepts are accepted, and only in HH:mm:ss form.
                // Trailing white space is allowed, and the value is rewritten in the same form.
                if ("timeItemType".Equals(ConceptRef?.Type.LocalName()))
                {
                    if (string.IsNullOrWhiteSpace(_uiValue))
                    {
                        Value = string.Empty;
                        return result;
                    }

                    if (DateTime.TryParseExact(_uiValue, "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowTrailingWhite, out DateTime val))
                    {
                        Value = val.ToString("HH:mm:ss");
                    }
                    else
                        result = "Не удалось преобразовать в значение времени по формату ЧЧ:ММ:СС введенное значение " + _uiValue;
                }
                else
                    result = "Неизвестный тип элемента, ввод значений недопустим";
            }
            else
            if (
                ElType == TaxonomyReader.XsdType.Decimal ||
                ElType == TaxonomyReader.XsdType.Monetary ||
                ElType == TaxonomyReader.XsdType.Pure ||
                ElType == TaxonomyReader.XsdType.Shares ||
                ElType == TaxonomyReader.XsdType.Percent
                )
            {
                // The same normalisation as ValidateUiEditValue; for example, "-1 500,25" becomes
                // "-1500.25". The parsed decimal is written back with the invariant culture, so
                // trailing zeros such as in "1.50" are kept.
                string str = _uiValue?.Replace(",", ".")?.Replace(" ","")?.Replace('\u00A0'.ToString(), "")??"";

                if (string.IsNullOrWhiteSpace(str))
                {
                    Value = string.Empty;
                }
                else
                if (!str.StartsWith(".") && !str.StartsWith("-.") && !str.StartsWith("+.")
                 && decimal.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal dValue) )
                {
                    Value = dValue.ToString(CultureInfo.InvariantCulture);
                }
                else
                    result = "Не удалось преобразовать введенное значение в число " + _uiValue;

            }
            else
            if (ElType == TaxonomyReader.XsdType.Integer)
            {
                // Integer input loses spaces only; for example, "1 000" is stored as "1000".
                string str = _uiValue?.Replace(" ", "")?.Replace('\u00A0'.ToString(), "") ?? "";
                if (string.IsNullOrWhiteSpace(str))
                {
                    Value = string.Empty;
                }
                else
                if (long.TryParse(str, out long lValue))
                {
                    Value = lValue.ToString();
                }
                else
                    result = "Не удалось преобразовать введенное значение в целое число " + _uiValue;

            }
            else
            if (ElType == TaxonomyReader.XsdType.DateTime) // элементы типа дата
            {

                if(string.IsNullOrWhiteSpace(_uiValue))
                {
                    Value = string.Empty;
                    return result;
                }
                // Same accepted date forms as the date edit buffer. The stored value is always
                // yyyy-MM-dd.
                if(DateTime.TryParseExact(_uiValue, new string[] {
                    "yyyy-MM-dd",
                    "dd.MM.yyyy",
                    "dd/MM/yyyy",
                    "dd-MM-yyyy",
                    "dd,MM,yyyy"
                    }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
                {
                    Value = val.ToString("yyyy-MM-dd");
                }
                else
                    result = "Не удалось преобразовать введенное значение в дату " + _uiValue;

            }
            else
            if (ElType == TaxonomyReader.XsdType.DateTimeItem) // элементы типа дата со временем
            {

                if (string.IsNullOrWhiteSpace(_uiValue))
                {
                    Value = string.Empty;
                    return result;
                }
                // Date-time input must match the full ISO form with a literal T, and it is stored
                // in the same form.
                if (DateTime.TryParseExact(_uiValue, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
                {
                    Value = val.ToString("yyyy-MM-ddTHH:mm:ss");
                }
                else
                    result = "Не удалось преобразовать в дату со временем по формату ГГГГ-ММ-ДДTЧЧ:MM:CC введенное значение " + _uiValue;

            }
            else
            if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2)
            {
                // The trimmed display text must equal a label exactly. On failure the value is
                // cleared and the error names the text.
                var item = EnumItems.FirstOrDefault(p => p.Label.Equals(_uiValue?.Trim()));
                if (item != null)
                {
                    Value = item.Qname;
                }
                else
                {
                    result = "Недопустимое значение списка: " + _uiValue;
                    Value = string.Empty;
                }
            }
            else
            if (ElType == TaxonomyReader.XsdType.EnumerationSetItemType2)
            {
                // Each comma-separated label must match an element exactly. An unknown or repeated
                // label stops the loop with an error.
                var textEnumItems = SplitEnum2UIValues(_uiValue, EnumItems);

                if (textEnumItems.Any())
                {
                    var items = new HashSet<DomainElement>();
                    foreach (var textEnumItem in textEnumItems)
                    {
                        var item = EnumItems.FirstOrDefault(p => p.Label.Equals(textEnumItem.Trim()));
                        if (item != null)
                        {
                            if (items.Contains(item))
                            {
                                result = "Повторяющееся значение списка: " + textEnumItem;
                                Value = string.Empty;
                                break;
                            }
                            items.Add(item);
                        }
                        else
                        {
                            result = "Недопустимое значение списка: " + textEnumItem;
                            Value = string.Empty;
                            break;
                        }
                    }
                    // Accepted elements are stored as their Qnames, sorted ordinally and
                    // space-separated.
                    if (items.Count > 0)
                        Value = items.OrderBy(p => p.Qname, StringComparer.Ordinal).Select(p => p.Qname).Aggregate<string>((current, next) => current + " " + next).TrimStart();
                    else
                        Value = string.Empty;
                }
            }
            else
            {
                {
                    // Strings and every other type not handled above are stored exactly as typed.
                    Value = _uiValue;
                }
            }
            return result;
        }
        /// <summary>
        /// Возвращает единицу измерения на основе остальных ограничений, если оно там присутствует и подпадает под теги вертикального заголовка
        /// </summary>
        /// <returns></returns>
        private Unit GetUnit()
        {
            // Looks for a unit constraint on the X, then Y, then Z axis. Within a list it prefers
            // the last unit constraint whose tag is selected, and otherwise the last untagged one.
            // The unit text is read from the first child of the first child of the first value
            // node.
            Unit result = null;
            constrainttype item = null;
            List<constrainttype>[] constList = [ConstraintsX, ConstraintsY, ConstraintsZ];
            bool unitConstraitsFound = false;
            foreach (var currentConstraintList in constList)
            {
                if (currentConstraintList != null)
                {
                    List<constrainttype> testList = new List<constrainttype>(currentConstraintList.Where(p => p.aspect == "unit"));
                    foreach (var currentConstraint in currentConstraintList)
                    {
                        if (TagSelectors?.Any() == true)
                        {
                            item = testList.LastOrDefault(p => p.aspect == "unit" && TagSelectors.Contains(p.tag));
                        }
                        if (item == null)
                            item = testList.LastOrDefault(p => p.aspect == "unit" && p.tag == null);
                        if (item != null)
                        {
                            string uPrefix = item.value.Any[0].ChildNodes[0].ChildNodes[0].Value.GetPrefix();
                            string uName = item.value.Any[0].ChildNodes[0].ChildNodes[0].Value.GetLocalName();

                            // A prefix part that is the ISO 4217 or the XBRL instance namespace
                            // URI is replaced with its conventional prefix. The unit is then built
                            // as local name plus prefix:local name; for example, "iso4217:USD"
                            // gives a Unit named "USD" with measure "iso4217:USD".
                            if (uPrefix.Equals("http://www.xbrl.org/2003/iso4217", StringComparison.InvariantCultureIgnoreCase))
                                uPrefix = "iso4217";
                            else
                            if (uPrefix.Equals("http://www.xbrl.org/2003/instance", StringComparison.InvariantCultureIgnoreCase))
                                uPrefix = "xbrli";
                            result = new Unit(uName, $"{uPrefix}:{uName}");
                            unitConstraitsFound = true;
                            break;
                        }
                        else
                        if (unitConstraitsFound)
                            break;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Метод анализирующий констрейнты и ищет в концептах соответствующие связи с концептами. Возвращает концепт с связанными
        /// ограничениями на измерения
        /// </summary>
        private IConcept GetConcept()
        {
            // Looks for a concept constraint on the X, then Y, then Z axis. Within a list it
            // prefers the last tagged match and otherwise the last untagged one. An abstract
            // concept is dropped from the candidates and the search repeats, so a header concept
            // does not hide a reportable one after it. When no non-abstract concept is found,
            // _editable is cleared.
            IConcept result = null;
            constrainttype item = null;
            List<constrainttype>[] constList = [ConstraintsX, ConstraintsY, ConstraintsZ];
            bool conceptFound = false;
            foreach (var currentConstraintList in constList)
            {
                if (currentConstraintList != null)
                {
                    List<constrainttype> testList = new List<constrainttype>(currentConstraintList.Where(p => p.aspect == "concept"));
                    foreach (var currentConstraint in currentConstraintList)
                    {
                        if (TagSelectors?.Any() == true)
                        {
                            item = testList.LastOrDefault(p => p.aspect == "concept" && TagSelectors.Contains(p.tag));
                        }
                        if (item == null)
                            item = testList.LastOrDefault(p => p.aspect == "concept" && p.tag == null);
                        if (item != null)
                        {
                            result = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(new XmlQualifiedName(item.value.Any[0].Value.GetLocalName(), item.value.Any[0].Value.GetPrefix()));

                            if (result.Abstract)
                            {
                                testList.Remove(item);
                                item = null;
                                continue;
                            }
                            else
                            {
                                // найден подходящий констрейнт с нужным концептом
                                conceptFound = true;
                                break;
                            }
                        }
                        if (conceptFound)
                            break;
                    }
                }
            }
            if (result == null)
                _editable = false;
            return result;
        }

        /// <summary>
        /// Метод анализирует ячейку и определяет периоды для концепта в ней
        /// </summary>
        private Period GetPeriod()
        {
            // Picks the period constraint whose kind fits the concept: instant for instant
            // concepts, and anything else for duration concepts. Tagged constraints are preferred,
            // then untagged ones. The first axis that yields a match ends the scan.
            Period result = null;
            constrainttype item = null;
            bool foundPeriod = false;
            List<constrainttype>[] constList =[ConstraintsX,ConstraintsY,ConstraintsZ];
            foreach (var currentConstraintList in constList)
            {
                if (currentConstraintList != null)
                {
                    // Records whether any axis has period constraints at all, even of the wrong
                    // kind. This decides below between using the defaults freely and requiring
                    // them to match a constraint.
                    foundPeriod = foundPeriod || currentConstraintList.Any(p => p.aspect == "period");
                    if (TagSelectors?.Any() == true)
                    {

                        // ConceptRef must be non-null here. PeriodRef only calls this while
                        // _editable holds, which a failed concept lookup clears.
                        if (ConceptRef.PeriodType == XbrlPeriodTypeEnum.instant)
                            item = currentConstraintList.LastOrDefault(p => p.aspect == "period" && TagSelectors.Contains(p.tag) && p.value.Any[0].Name == "instant");
                        else
                            item = currentConstraintList.LastOrDefault(p => p.aspect == "period" && TagSelectors.Contains(p.tag) && p.value.Any[0].Name != "instant");
                    }

                    if (item == null)
                    {
                        if (ConceptRef.PeriodType == XbrlPeriodTypeEnum.instant)
                            item = currentConstraintList.LastOrDefault(p => p.aspect == "period" && p.tag == null && p.value.Any[0].Name == "instant");
                        else
                            item = currentConstraintList.LastOrDefault(p => p.aspect == "period" && p.tag == null && p.value.Any[0].Name != "instant");
                    }
                    if (item != null)
                        break;
                }
            }

            if (item == null)
            {
                // If period constraints exist but none fits, the default period is used only when
                // some constraint names exactly the same dates. Otherwise the cell becomes
                // read-only and the period stays null.
                if (foundPeriod)
                {
                    if (ConceptRef.PeriodType == XbrlPeriodTypeEnum.instant)
                    {
                        string instantString = _ctx.DefInstantPeriod.Instant.ToString("yyyy-MM-dd");
                        if (constList.Any(cc=>cc!=null && cc.Any(p => "period".Equals(p.aspect) && "instant".Equals(p.value.Any[0].Name) && instantString.Equals(p.value.Any[0].FirstChild?.Value))))
                        {
                            result = _ctx.DefInstantPeriod;
                        }
                        else
                            Editable = false;
                    }
                    else
                    {
                        string startDateString = _ctx.DefDurationPeriod.StartDate.ToString("yyyy-MM-dd");
                        string endDateString = _ctx.DefDurationPeriod.EndDate.ToString("yyyy-MM-dd");
                        if (constList.Any(cc => cc != null && cc.Any(p =>
                        "period".Equals(p.aspect) && p.value.Any.Any(pp => "startDate".Equals(pp.Name) && startDateString.Equals(pp.FirstChild?.Value)) && p.value.Any.Any(pp => "endDate".Equals(pp.Name) && endDateString.Equals(pp.FirstChild?.Value)))))
                        {
                            result = _ctx.DefDurationPeriod;
                        }
                        else
                            Editable = false;

                    }

                }
                else
                if (ConceptRef.PeriodType == XbrlPeriodTypeEnum.instant)
                {
                    result = _ctx.DefInstantPeriod;
                }
                else
                {
                    result = _ctx.DefDurationPeriod;
                }
            }
            else if (item.value.Any[0].Name == "instant")
            {
                // An instant constraint on a non-abstract duration concept makes the cell
                // read-only, but the period is still built from the instant date.
                if (!ConceptRef.Abstract && ConceptRef.PeriodType != XbrlPeriodTypeEnum.instant)
                    Editable = false;
                result = new Period(DateTime.ParseExact(item.value.Any[0].FirstChild.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            else
            {
                // A duration constraint needs both its start and end dates in yyyy-MM-dd form. A
                // missing one raises an exception naming the concept.
                if (!ConceptRef.Abstract && ConceptRef.PeriodType != XbrlPeriodTypeEnum.duration)
                    Editable = false;

                DateTime sDate = DateTime.MinValue;
                DateTime eDate = DateTime.MinValue;
                for (int i = 0; i < item.value.Any.Length; i++)
                {
                    if (item.value.Any[i].Name == "startDate")
                    {
                        sDate = DateTime.ParseExact(item.value.Any[i].FirstChild.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    else
                    if (item.value.Any[i].Name == "endDate")
                    {
                        eDate = DateTime.ParseExact(item.value.Any[i].FirstChild.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                }
                if (sDate == DateTime.MinValue || eDate == DateTime.MinValue)
                {
                    throw new Exception($"Неполное значение периоды duration для концепта {ConceptRef.Qname}");
                }
                result = new Period(sDate, eDate);
            }
            return result;
        }

        private string GetHrefForConverter(string conceptQname)
        {
            // Builds a file-name-plus-fragment reference from the concept's href; for example,
            // "dir/a.xsd#id" becomes "a.xsd#id".
            var qname = conceptQname.GetQname();
            var href = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(qname).href.Split('#');
            return Path.GetFileName(href[0]) + "#" + href[1];
        }

        private List<constrainttype> GetDimensionMembers(List<constrainttype> members)
        {
            // Takes the members whose tag is selected. If there are none, it takes only the
            // untagged ones, so tagged and untagged members are never mixed.
            List<constrainttype> result = new List<constrainttype>();
            if (TagSelectors?.Any() == true)
                result.AddRange(members.FindAll(p => TagSelectors.Contains(p.tag)));
            if (result.Count == 0)
                result.AddRange(members.FindAll(p => p.tag == null));
            return result;
        }

        private Scenario GetScenario()
        {
            // Builds the dimensional scenario. Every aspect other than period, concept, entity
            // identifier and unit counts as a dimension. Prefixes for the dimension and member
            // namespaces are found or added in the taxonomy namespace manager and declared in the
            // instance before members are added.
            Scenario Scenario = new Scenario(_ctx.XBRLInstance);
            List<constrainttype>[] constList = [ConstraintsX, ConstraintsY, ConstraintsZ];

            {
                foreach (var currentConstraintList in constList)
                {
                    if (currentConstraintList != null)
                    {
                        List<constrainttype> dimensionMembers = currentConstraintList.FindAll(p =>
                            p.aspect != "period" &&
                            p.aspect != "concept" &&
                            p.aspect != "entityIdentifier" &&
                            p.aspect != "unit");
                        dimensionMembers = GetDimensionMembers(dimensionMembers);
                        List<constrainttype> dimensions = new List<constrainttype>();
                        // Walking backwards keeps the last constraint for each dimension; for
                        // example, two constraints on one dimension at positions 0 and 2 leave
                        // only the one at position 2.
                        for (int i = dimensionMembers.Count - 1; i > -1; i--)
                        {
                            if (!dimensions.Any(p => p.aspect == dimensionMembers[i].aspect))
                                dimensions.Add(dimensionMembers[i]);
                        }

                        foreach (constrainttype dimensionMember in dimensions)
                        {
                            XmlQualifiedName dimQname = new XmlQualifiedName(dimensionMember.aspect.GetLocalName(), dimensionMember.aspect.GetPrefix());
                            // A dimension whose concept has a typed domain is added as a typed
                            // member. The value element's name and text become the typed content,
                            // and its own namespace is declared.
                            if (!string.IsNullOrEmpty(_data.TaxonomyInfo.Taxonomy.GetConceptByQname(dimQname).TypedDomainRef))
                            {
                                string ns = dimensionMember.value.Any[0].NamespaceURI;
                                string measurePrefix = Utility.FindOrAddPrefix(_data.TaxonomyInfo.Taxonomy.NamespaceManager, dimensionMember.value.Any[0].NamespaceURI);
                                if (_ctx.XBRLInstance?.Namespaces.HasNamespace(measurePrefix) == false)
                                    _ctx.XBRLInstance?.Namespaces.AddNamespace(measurePrefix, ns);
                                string namespaceQname = dimensionMember.aspect.GetPrefix();
                                string dimensionNamePrefix = Utility.FindOrAddPrefix(_data.TaxonomyInfo.Taxonomy.NamespaceManager, dimensionMember.aspect.GetPrefix());
                                if (_ctx.XBRLInstance?.Namespaces.HasNamespace(dimensionNamePrefix) == false)
                                    _ctx.XBRLInstance?.Namespaces.AddNamespace(dimensionNamePrefix, namespaceQname);
                                Scenario.AddTypedMember(dimensionNamePrefix + ":" + dimensionMember.aspect.GetLocalName(),
                                                           measurePrefix + ":" + dimensionMember.value.Any[0].Name,
                                                           dimensionMember.value.Any[0].FirstChild.Value,
                                                           namespaceQname, ns);
                            }
                            else
                            {
                                string measurePrefix = dimensionMember.value.Any[0].Value.GetPrefix();
                                string nameMeasure = Utility.FindOrAddPrefix(_data.TaxonomyInfo.Taxonomy.NamespaceManager, dimensionMember.value.Any[0].Value.GetPrefix());
                                if (_ctx.XBRLInstance?.Namespaces.HasNamespace(nameMeasure) == false)
                                    _ctx.XBRLInstance?.Namespaces.AddNamespace(nameMeasure, measurePrefix);
                                string namespaceQname = dimensionMember.aspect.GetPrefix();
                                string dimensionNamePrefix = Utility.FindOrAddPrefix(_data.TaxonomyInfo.Taxonomy.NamespaceManager, dimensionMember.aspect.GetPrefix());
                                if (_ctx.XBRLInstance?.Namespaces.HasNamespace(dimensionNamePrefix) == false)
                                    _ctx.XBRLInstance?.Namespaces.AddNamespace(dimensionNamePrefix, namespaceQname);
                                // For an explicit dimension, a member equal to the dimension's
                                // default member is left out of the scenario, as the XBRL
                                // Dimensions rules require for default members.
                                var defMemberVal = _data.TaxonomyInfo.Taxonomy.Dimensions.DefaultMembers.GetDefaultMember(dimensionMember.aspect.GetQname());
                                if (defMemberVal != null)
                                {
                                    if (!dimensionMember.value.Any[0].Value.GetQname().Equals(defMemberVal))
                                        Scenario.AddExplicitMember(dimensionNamePrefix + ":" + dimensionMember.aspect.GetLocalName(), nameMeasure + ":" + dimensionMember.value.Any[0].Value.GetLocalName(),
                                            namespaceQname, measurePrefix);
                                }
                                else
                                    Scenario.AddExplicitMember(dimensionNamePrefix + ":" + dimensionMember.aspect.GetLocalName(), nameMeasure + ":" + dimensionMember.value.Any[0].Value.GetLocalName(),
                                        namespaceQname, measurePrefix);
                            }
                        }
                    }
                }
            }
            return Scenario;
        }



        public Context GetContext()
        {
            // A scenario is attached only when it holds at least one member. The entity is always
            // the report default, and the period comes from PeriodRef.
            Context itemContext = null;
            Scenario scenario = GetScenario();
            itemContext = new Context();
            if (scenario.ExplicitMembers.Count > 0 || scenario.TypedMembers.Count > 0)
            {
                itemContext.Scenario = scenario;
            }
            itemContext.Entity = _ctx.DefEntity;
            itemContext.Period = PeriodRef;
            // The assembled context is passed through the instance's GetExisting, and that call's
            // result becomes the cell's context.
            itemContext = _ctx.XBRLInstance.Contexts.GetExisting(itemContext);

            return itemContext;
        }



        public void Dispose()
        {
            // Deregistration from the sync service happens only when the concept and context
            // reported through ISyncValue have already been filled, which happens on the first
            // reads of those properties.
            WeakReferenceMessenger.Default.UnregisterAll(this);
            if (xbrlInstanceConcept != null && xbrlInstanceContext != null)
                _cellSync.DeregisterCell(this);

            _uiValue = null;
            _instanceFact = null;
            _concept = null;
            _concept = null;
            _period = null;
            _unit = null;
            _unitConstraint = null;
            // The constraint lists and tag selectors are cleared in place. Any other holder of the
            // same list objects sees them emptied.
            Constraints?.Clear();
            ConstraintsX?.Clear();
            ConstraintsY?.Clear();
            ConstraintsZ?.Clear();
            TagSelectors?.Clear();
            xbrlInstanceConcept = null;
            xbrlInstanceContext = null;
            // From here on, ContextRef and InstanceFact stop resolving.
            isDisposed = true;
        }

        public TaxonomyReader.XsdType ElType
        {
            get
            {
                // Recomputed on every read from the concept's type, so it follows any change of
                // ConceptRef.
                return GetLegacyElType(ConceptRef?.Type);
            }
        }

        public TableCellItemTypeEnum ItemType
        {
            get
            {
                // Chooses the editor: a combo box for single enums, a multi-select for sets,
                // pickers for dates and date-times, numeric text boxes for the numeric kinds, and
                // a text box otherwise, including for strings and unknown types.
                TableCellItemTypeEnum result = TableCellItemTypeEnum.TextBox;
                if (ElType == TaxonomyReader.XsdType.EnumerationItemType || ElType == TaxonomyReader.XsdType.EnumerationItemType2)
                {
                    return TableCellItemTypeEnum.ComboBox;
                }
                if (ElType == TaxonomyReader.XsdType.EnumerationSetItemType2)
                {
                    return TableCellItemTypeEnum.ComboBoxMultySelect;
                }
                if (ElType == TaxonomyReader.XsdType.DateTime)
                {
                    return TableCellItemTypeEnum.DataPicker;
                }
                if (ElType == TaxonomyReader.XsdType.DateTimeItem)
                {
                    return TableCellItemTypeEnum.DataTimePicker;
                }
                if (ElType == TaxonomyReader.XsdType.String)
                {
                    return TableCellItemTypeEnum.TextBox;
                }
                if (ElType == TaxonomyReader.XsdType.Decimal ||
                    ElType == TaxonomyReader.XsdType.Monetary ||
                    ElType == TaxonomyReader.XsdType.Pure ||
                    ElType == TaxonomyReader.XsdType.Shares ||
                    ElType == TaxonomyReader.XsdType.Percent)
                {
                    return TableCellItemTypeEnum.TextBoxNumericDecimal;
                }
                if (ElType == TaxonomyReader.XsdType.Integer)
                {
                    return TableCellItemTypeEnum.TextBoxNumeric;
                }
                if (ElType == TaxonomyReader.XsdType.DateTimeItem) // элементы типа дата и время
                    return TableCellItemTypeEnum.DateTimeItemType;
                
                return result;
            }
        }

        public TextAlignment TextAlignment
        {
            get
            {
                // Numeric kinds are right-aligned and everything else left-aligned.
                if (ElType == TaxonomyReader.XsdType.Decimal ||
                    ElType == TaxonomyReader.XsdType.Monetary ||
                    ElType == TaxonomyReader.XsdType.Pure ||
                    ElType == TaxonomyReader.XsdType.Shares ||
                    ElType == TaxonomyReader.XsdType.Percent ||
                    ElType == TaxonomyReader.XsdType.Integer
                    )
                {
                    return TextAlignment.Right;
                }

                return TextAlignment.Left;
            }
        }

        private AsyncRelayCommand _addAspectValueCommand;
        /// <summary>
        /// Команда добавления значения открытого измерения
        /// </summary>
        public AsyncRelayCommand AddAspectValueCommand =>
            _addAspectValueCommand ??= new AsyncRelayCommand(async () =>
            {
                // The command only shows an information dialog keyed by the command's name.
                await _dialog.ShowInformation(nameof(AddAspectValueCommand));
            });

        /// <summary>
        /// The add button appears only when the package is opened in package mode and an
        /// open-aspect name has been assigned.
        /// </summary>
        public bool HasChildNodeOpenAspectName => !String.IsNullOrWhiteSpace(ChildNodeOpenAspectName);
        public bool NeedAddOpenAspectButton => _data.Package?.OpenMode == OpenModeEnum.package && HasChildNodeOpenAspectName;
        public string ChildNodeOpenAspectName { get; set; }
        /// <summary>
        /// Always false, so the delete button for open aspects is never shown.
        /// </summary>
        public bool IsOpenAspectNode { get => false; }
        public bool NeedDelOpenAspectButton => _data.Package?.OpenMode == OpenModeEnum.package && IsOpenAspectNode;


        /// <summary>
        /// Метод определяет, можно ли редактировать ячейку
        /// </summary>
        public bool Editable
        {
            get
            {
                // Besides the flag, the cell needs a concept, a period and a non-abstract concept.
                // Reading this may resolve the concept and recompute the period, and GetPeriod may
                // itself raise Editable notifications.
                return _editable && ConceptRef != null && PeriodRef != null && ConceptRef?.Abstract != true;
            }
            set
            {
                // Also refreshes CellValueEditable, which mirrors this property for bindings.
                _editable = value;
                OnPropertyChanged(nameof(Editable));
                OnPropertyChanged(nameof(CellValueEditable));
            }
        }

        public bool CellValueEditable => Editable;

        private string commentText = null;
        public string CommentText
        {
            get
            {
                // Built once from the footnotes linked to the fact's id and joined with new lines.
                // A fact without an id yields an empty string. The footnote message handlers and
                // SyncValue reset the cache.
                if (commentText == null)
                {
                    string result = "";
                    if (!string.IsNullOrEmpty(InstanceFact?.Id))
                    {
                        foreach (FootNote fn in FootnoteUtility.GetFootNotes(_data.Package.XBRLInstance.FootNoteLink, InstanceFact?.Id))
                        {
                            result += result == "" ? fn.Value : Environment.NewLine + fn.Value;
                        }
                    }
                    commentText = result;
                }
                return commentText;
            }
        }

        bool? hasComments = null;
        public bool HasComments
        {
            // Queried from the footnote link on every read. Assigning any value only raises the
            // change notifications and drops the cached comment text.
            get => FootnoteUtility.GetFootNotes(_data.Package?.XBRLInstance?.FootNoteLink, InstanceFact?.Id).Any();
            set
            {
                OnPropertyChanged(nameof(HasComments));
                commentText = null;
                OnPropertyChanged(nameof(CommentText));
            }
        }

        string _foundCellId = String.Empty;
        /// <summary>
        /// Set by the table search. The search-cancel message handler empties it.
        /// </summary>
        public string FoundCellId
        {
            get => _foundCellId;
            set
            {
                _foundCellId = value;
                OnPropertyChanged(nameof(FoundCellId));
                OnPropertyChanged(nameof(HasFoundCellId));
            }

        }

        public bool HasFoundCellId => !String.IsNullOrEmpty(FoundCellId);

        public bool _isSelectedFoundCell = false;
        public bool IsSelectedFoundCell
        {
            get => _isSelectedFoundCell;
            set
            {
                _isSelectedFoundCell = value;
                OnPropertyChanged(nameof(IsSelectedFoundCell));
            }
        }

        string decimalsUnitsParametersKey = null;
        public string DecimalsUnitsParametersKey
        {
            // With no explicit key, the currently selected table role selects the decimals and
            // units parameters.
            get => decimalsUnitsParametersKey ?? _ctx.SelectedTableRole;
            set => decimalsUnitsParametersKey = value;
        }

        DecimalsUnitsParameters _decimalsUnitsParameters = null;
        public DecimalsUnitsParameters DecimalsUnitsParameters
        {
            get
            {
                // Loaded from the package on the first read. The DecimalsUnitsChangedMessage
                // handler clears it through the private setter.
                if (_decimalsUnitsParameters == null)
                    _decimalsUnitsParameters = _data.Package.GetDecimalsUnitsParameters(DecimalsUnitsParametersKey);
                return _decimalsUnitsParameters;
            }
            private set => _decimalsUnitsParameters = value;
        }

        public bool IsEnum2EnumerationSetItemType => ElType == TaxonomyReader.XsdType.EnumerationSetItemType2;

        private AsyncRelayCommand _editEnum2SetValueCommand;
        /// <summary>
        /// Команда показа окна настройки значений enum2 
        /// </summary>
        public AsyncRelayCommand EditEnum2SetValueCommand =>
            _editEnum2SetValueCommand ??= new AsyncRelayCommand(async () =>
            {
                // The set-editing dialog opens only for an editable cell and receives this cell as
                // its target.
                if(Editable)
                {
                    var vmSet = _dialog.CreateDialogWindow<EnumSetControlViewModel>();
                    vmSet.CurrentCell = this;
                    await _dialog.ShowDialogWindow(null, vmSet);
                }    
            });

        public void SyncValue(ISyncValue value)
        {
            // Called by the sync service when another cell changed a fact; here the argument
            // supplies the sibling's context. The display and fact caches are dropped so that
            // everything is re-read from the instance.
            _uiValue = null;
            _instanceFact = null;
            // A cell without a context id adopts the sibling's context, so it finds the fact
            // created there.
            if (string.IsNullOrEmpty(ContextRef?.Id))
                ContextRef = value.XBRLInstanceContext;
            _instanceFact = FindFact();
            // Without a fact the enum selection is cleared, so the next read rebuilds an empty
            // selection.
            if (InstanceFact != null)
            {
                _value = InstanceFact.Value;
            }
            else
            {
                _value = null;
                EnumItem = null;
                _selectedEnumItems = null;
            }
            // The display is rebuilt and every dependent binding is notified, including
            // editability and comments, because the fact may have gained or lost footnotes.
            SetUiValue();
            OnPropertyChanged(nameof(UiValue));
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(Editable));
            OnPropertyChanged(nameof(CellValueEditable));
            OnPropertyChanged(nameof(HasComments));
            commentText = null;
            OnPropertyChanged(nameof(CommentText));
        }

        Context xbrlInstanceContext = null;
        /// <summary>
        /// Caches the first context seen. The ContextRef setter and Dispose overwrite it.
        /// </summary>
        public Context XBRLInstanceContext => xbrlInstanceContext ?? (xbrlInstanceContext = ContextRef);

        public string XBRLInstanceValue => Value;

        XmlQualifiedName xbrlInstanceConcept = null;
        /// <summary>
        /// Caches the concept Qname. Dispose also checks it to decide whether to deregister.
        /// </summary>
        public XmlQualifiedName XBRLInstanceConcept => xbrlInstanceConcept ?? (xbrlInstanceConcept = ConceptRef?.Qname);

        /// <summary>
        /// Если корректировать таблицу нельзя в принципе, значит показываем просто значение, поэтому форму показываем в режиме просмотра
        /// </summary>
        public bool IsInViewMode => _data.Package == null || _data.Package.OpenMode == OpenModeEnum.xbrl;
        #region Validation
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        public void OnErrorsChanged(string propertyName)
        {
            // Raised by SetError whenever a property's errors are replaced or removed.
            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public void SetError(string propertyName, string error)
        {
            // Clear any errors if the error string is null or empty
            if (string.IsNullOrEmpty(error))
            {
                // Clearing notifies only when the property actually had errors.
                if (this._errorLookup.Remove(propertyName))
                {
                    this.OnErrorsChanged(propertyName);
                }
            }
            else
            {
                // Each property holds at most one message: an existing list is emptied and
                // refilled.
                if (this._errorLookup.TryGetValue(propertyName, out List<string> errors))
                {
                    errors.Clear();
                    errors.Add(error);
                }
                else
                {
                    var errorsCollection = new List<string>() { error };
                    this._errorLookup.Add(propertyName, errorsCollection);
                }

                this.OnErrorsChanged(propertyName);
            }
        }


        /// <summary>
        /// Gets a value that indicates whether the entity has errors.
        /// </summary>
        /// <value>Returns <c>true</c> if the entity currently has validation errors; otherwise <c>false</c>.</value>
        public virtual bool HasErrors
        {
            // True while any property has an error, so EndEdit reverts on an error from any
            // property, not only from UiValue.
            get { return this._errorLookup.Count > 0; }
        }

        /// <summary>
        /// Returns the validation errors for a specified property or for the entire entity.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve validation errors for;
        /// or null or <see cref="F:System.String.Empty"/> to retrieve entity-level errors.</param>
        /// <returns>The validation errors for the property or entity.</returns>
        public virtual IEnumerable GetErrors(string propertyName)
        {
            // A null name or an unknown property gives an empty sequence. Entity-level errors are
            // never stored.
            if (propertyName != null && this._errorLookup.TryGetValue(propertyName, out List<string> errors))
            {
                return errors;
            }

            return Array.Empty<object>();
        }

        Dictionary<string, List<string>> _errorLookup = new();
        /// <summary>
        /// Validates the given property of this instance.
        /// </summary>
        /// <param name="propertyName">This instance property to validate.</param>
        public virtual void ValidateProperty(string propertyName)
        {
            // Runs the indexer, which for enum, date and display values also writes Value. A
            // non-empty result is stored. Otherwise an earlier error for the property is removed.
            string testResult = this[propertyName];
            if (!string.IsNullOrEmpty(testResult))
                SetError(propertyName, testResult);
            else
            if (_errorLookup.TryGetValue(propertyName, out List<string> errors))
            {
                SetError(propertyName, null);
            }
        }

        #endregion Валидация

        public bool IsGroupNumberSeparatorsRequired
        {
            // The six numeric kinds that show group separators. The same set allows decimals and
            // right alignment.
            get => ElType == TaxonomyReader.XsdType.Decimal ||
                ElType == TaxonomyReader.XsdType.Monetary ||
                ElType == TaxonomyReader.XsdType.Pure ||
                ElType == TaxonomyReader.XsdType.Shares ||
                ElType == TaxonomyReader.XsdType.Percent ||
                ElType == TaxonomyReader.XsdType.Integer;
        }

        /// <summary>
        /// Multi-select cells are not excluded here, so enumeration sets count as text boxes.
        /// </summary>
        public bool IsTextBox => ItemType != TableCellItemTypeEnum.ComboBox &&
            ItemType != TableCellItemTypeEnum.DataPicker &&
            !this.IsGroupNumberSeparatorsRequired;
        public bool IsComboBox => ItemType == TableCellItemTypeEnum.ComboBox;
        public bool IsDatePicker => ItemType == TableCellItemTypeEnum.DataPicker;

        public bool IsTextBoxWithGroupNumberSeparators => ItemType != TableCellItemTypeEnum.ComboBox &&
            ItemType != TableCellItemTypeEnum.DataPicker &&
            this.IsGroupNumberSeparatorsRequired;
        public void BeginEdit()
        {
            // Numeric cells edit a copy of the display text and date cells a date buffer, while
            // other editors bind to UiValue directly.
            if(this.IsTextBoxWithGroupNumberSeparators)
            {
                UiEditValue = UiValue;
            }
            else if (this.IsDatePicker)
            {
                UiDateEditValue = UiValue;
            }
            // The display text at the start of the edit is kept so that cancel or a failed commit
            // can restore it.
            prevUiValue = UiValue;
        }
        string prevUiValue = null;
        public void CancelEdit()
        {
            // Restoring through the setter re-validates, and for non-enum types it also writes the
            // earlier value back into Value.
            UiValue = prevUiValue;
            ValidateProperty(nameof(UiValue));
        }
        public void EndEdit()
        {
            // The buffer is committed through the UiValue setter, which validates it and writes
            // Value.
            if (this.IsTextBoxWithGroupNumberSeparators)
            {
                UiValue = UiEditValue;
            }
            else
            if(this.IsDatePicker)
            {
                UiValue = UiDateEditValue;
            }

            // Any remaining error restores the text from BeginEdit and re-validates it.
            if (HasErrors)
            {
                UiValue = prevUiValue;
                ValidateProperty(nameof(UiValue));
            }
        }

        /// <summary>
        /// Flags set from outside this class to mark formula errors, notifying the view on each
        /// change.
        /// </summary>
        private bool _hasFormulaError = false;
        public bool HasFormulaError
        {
            get => _hasFormulaError;
            set
            {
                _hasFormulaError = value;
                OnPropertyChanged(nameof(HasFormulaError));
            }
        }

        public bool _isSelectedFormulaErrorCell = false;
        public bool IsSelectedFormulaErrorCell
        {
            get => _isSelectedFormulaErrorCell;
            set
            {
                _isSelectedFormulaErrorCell = value;
                OnPropertyChanged(nameof(IsSelectedFormulaErrorCell));
            }
        }

        /// <summary>
        /// Public cache behind CellIndex. Null means "not built yet".
        /// </summary>
        public TableIndexerXbrlCell cellIndex = null;

        public TableIndexerXbrlCell CellIndex => cellIndex ?? (cellIndex = GetCellIndex());

        private TableIndexerXbrlCell GetCellIndex()
        {
            // The index exists only for a cell with a concept, period and context; otherwise it
            // stays null and is rebuilt on the next read.
            if (ConceptRef != null && PeriodRef != null && ContextRef != null)
            {
                List<DimensionMember> dimensionMembers = Utility.GetMembersFromContext(ContextRef);
                var builder = TableIndexerXbrlContext.Builder.Create();
                foreach (DimensionMember dimensionMamber in dimensionMembers)
                {
                    // Typed members are passed with their own overload, so their typed content
                    // goes into the index.
                    if (dimensionMamber is DimensionTypedMember ex)
                        builder.AddDimensionMember(ex);
                    else
                        builder.AddDimensionMember(dimensionMamber);
                }
                TableIndexerXbrlContext tableIndexerXbrlContext = builder.Build();


                // A StartDate of MinValue marks an instant period, whose Instant is used as the
                // start. Duration periods use their start and end dates.
                return new TableIndexerXbrlCell(ConceptRef.Qname, tableIndexerXbrlContext,
                    DateTime.MinValue.Equals(PeriodRef.StartDate)
                         ? PeriodRef.Instant
                         : PeriodRef.StartDate,
                         PeriodRef.EndDate);
            }
            return null;

        }

        /// <summary>
        /// Grid position, assigned by the owner of the cell.
        /// </summary>
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }
}
