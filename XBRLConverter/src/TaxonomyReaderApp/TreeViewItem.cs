/*
 * A node of a taxonomy tree bound to a WPF view, holding one report fact. Every node owns a
 * FactValue created in the private constructor, and many properties simply read or write that
 * fact. Children load lazily: ReLoadChildrenNode asks a TreeViewTaxonomyBuilder to fill them under
 * a lock shared by all nodes, and UnLoadChildrenNode swaps them back for a placeholder.
 * AxisMemberId builds a unique key from the axis/member ancestors found by walking Parent. It
 * caches that key and writes it into the fact. Parent, member flags, names and ReportDate must
 * therefore be set before AxisMemberId is first read, because later changes are not reflected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using XBRLConverter.Xbrl_Handle;
using ValueType = XBRLConverter.Xbrl_Handle.ValueType;
using Microsoft.Practices.ServiceLocation;
using XBRLConverter.Infrastructure;
using XBRLConverter.Log;
using XBRLConverter.Model;
using System.Threading;
using TaxonomyReader;
using XBRLConverter.ViewModel;
using System.Collections.Concurrent;

namespace TaxonomyReaderApp
{
    public class TreeViewItem : INotifyPropertyChanged, IDataErrorInfo
    {
        #region fields
        /// <summary>
        /// Character code 2 ends each axis-with-member entry in the AxisMemberId key. Code 1 (next
        /// field) separates axis, member and typed domain ref within one entry.
        /// </summary>
        public static char DELIMITER_BETWEEN_AXISES_WITH_MEMBERS = Microsoft.VisualBasic.Strings.Chr(2);
        public static char DELIMITER_BETWEEN_AXIS_AND_MEMBER = Microsoft.VisualBasic.Strings.Chr(1);
        /// <summary>
        /// Separates namespace from name in the key. It also precedes the date suffix that instant
        /// facts get.
        /// </summary>
        public static char DELIMITER_BETWEEN_NMSP_AND_NAME = ':';
        private bool _isAbstract;
        private bool isExpanded;
        private FactValue _fact;
        /// <summary>
        /// Cached result of AxisMemberId, valid once axisMemberIdFilled is true.
        /// </summary>
        private string axisMemberId;
        private ChildrenCollection _children = new ChildrenCollection();
        /// <summary>
        /// Dimensional path of this node, filled lazily by AxisesWithMembersPath from the ancestor
        /// chain.
        /// </summary>
        private List<AxisWithMember> _axisesWithMembersPath = new List<AxisWithMember>();
        /// <summary>
        /// Set once the key is computed. Nothing in this class resets it, so the key stays as first
        /// built.
        /// </summary>
        bool axisMemberIdFilled = false;
        /// <summary>
        /// Static, so the lock is shared by every node. Only one node in the process reloads its
        /// children at a time.
        /// </summary>
        private static object lockObj = new object();
        #endregion

        /// <summary>
        /// Every public constructor chains here, so each node starts with its own fact pointing
        /// back to it.
        /// </summary>
        private TreeViewItem() { _fact = new FactValue(this, true); }
        public TreeViewItem(string name)
            : this()
        { Name = name; }
        /// <summary>
        /// Only the name is taken from the member. IsMember, AxisName and the other member data
        /// must be set separately.
        /// </summary>
        public TreeViewItem(Member member)
            : this()
        { Name = member.Name; }
        public TreeViewItem(string name, bool isAbstract)
            : this()
        {
            Name = name;
            // Set through the property, so an abstract node has its ReportDate cleared and raises
            // a change notification.
            this.IsAbstract = isAbstract;
        }
        public TreeViewItem(string name, string href)
            : this()
        {
            Name = name;
            this.Href = href;
        }

        public TreeViewItem(string name, string href, bool isAbstract)
            : this()
        {
            Name = name;
            this.Href = href;
            this.IsAbstract = isAbstract;
        }
        /// <summary>
        /// Фильтрованные домены
        /// </summary>
        public List<HycDimension> FilteredDimensions { get; set; }
        /// <summary>
        /// Оси, для которых уже были построены домены
        /// </summary>
        public List<string> AxisesHrefsAlreadyBuilt { get; set; }
        /// <summary>
        /// Есть ли типизированный домен среди доменов данной оси
        /// </summary>
        public bool HasTypedDimension { get; set; }
        /// <summary>
        /// Адрес (href) измерения
        /// </summary>
        public string DimensionHref { get; set; }
        /// <summary>
        /// Нужно ли проверять поле excluded у осей при добавлении доменов
        /// </summary>
        public bool ShouldCheckExclusionsWhileAddingDomains { get; set; }
        /// <summary>
        /// Перечень typedMember-элементов (xbrldt:domainRef dimension могут указывать на typedMember)
        /// </summary>
        public List<HycElement> HycElements { get; set; }
        public ElementBO ElementInTaxonomy { get; set; }
        /// <summary>
        /// Является ли узел дерева узлом, для которого доступен фильтр
        /// </summary>
        public bool IsNodeForFilter => IsTable && !IsNodeWithDefinitionWithNoAxises;
        public bool IsButtonVisible
        {
            // A button is shown on filterable table nodes and on every first-level node.
            get { return IsNodeForFilter || IsFirstLevelTreeElement; }
        }
        /// <summary>
        /// First-level nodes show "D"; any other node with a visible button shows "...".
        /// </summary>
        public string ButtonContent { get { if (IsFirstLevelTreeElement) return "D"; else return "..."; } }
        public double Order { get; set; }
        public bool IsTable { get; set; }
        public bool IsNodeWithDefinitionWithNoAxises { get; set; }
        public bool IsFirstLevelTreeElement { get; set; }
        public bool IsSecondLevelTreeElement { get; set; }
        public bool IsBuiltByDefinitionBoundToPresentation { get; set; }
        public bool IsNodeFilled { get; set; }
        public XsdBO MyTaxonomy { get; set; }
        public DefinitionLinkBO MyDefinition { get; set; }
        public HyperCubeBO MyHyperCube { get; set; }
        public PresentationBO MyPresentationBO { get; set; }
        //Признак узла построенного в результате применения фильтра
        public bool IsEmptyTemporaryItem { get; set; }
        public PresentationLinkBO MyPresentationLinkBO { get; set; }
        /// <summary>
        /// Resolved through the service locator on every read. Returns null when the main view
        /// model is null.
        /// </summary>
        public PackageModel Package { get { return ServiceLocator.Current.GetInstance<IMainViewModel>()?.Package ?? null; } }

        public FactValue Fact
        {
            get { return _fact; }
            set { _fact = value; }
        }

        public string Name { get; set; }
        /// <summary>
        /// Stored on the fact, not here. AxisMemberId uses it, so setting it after the key is
        /// cached has no effect on the key.
        /// </summary>
        public string NameForInstance
        {
            get { return Fact.NameForInstance; }
            set { Fact.NameForInstance = value; }
        }

        public string NamespacePrefix
        {
            get { return Fact.NamespacePrefix; }
            set { Fact.NamespacePrefix = value; }
        }

        public string Href { get; set; }
        /// <summary>
        /// Returns the fragment after the first '#'. For example, "schema.xsd#elem" gives "elem".
        /// "#elem" (index 0) or an href without '#' gives an empty string, and a null or empty href
        /// is returned unchanged.
        /// </summary>
        public string HrefPart2
        {
            get
            {
                if (string.IsNullOrEmpty(Href))
                    return Href;
                else
                {
                    int i = Href.IndexOf("#"); 
                    if (i > 0)
                        return Href.Substring(i + 1);
                    else
                        return string.Empty;
                }
            }
        }

        public XsdType ElType
        {
            get { return Fact.ElType; }
            set { Fact.ElType = value; }
        }

        /// <summary>
        /// The getter returns the fact's value object itself, while the setter writes into that
        /// object's inner Value.
        /// </summary>
        public object Value
        {
            get { return Fact.Value; }
            set
            {
                Fact.Value.Value = value;

                // Marks the package as modified before notifying bindings, so the edit counts as
                // an unsaved change.
                var package = Package;
                package.ChangesInTreeWereMade = true;
                OnPropertyChanged(new PropertyChangedEventArgs("Value"));
            }
        }

        public DateTime? ReportDate
        {
            get { return Fact.ReportDate; }
            set { Fact.ReportDate = value; }
        }

        public ChildrenCollection Children
        {
            get { return _children; }
            set
            {
                _children = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Children"));
            }
        }

        /// <summary>
        /// Maps the node to a numeric type code. Abstract gives 0; boolean and date give 1;
        /// monetary 2; enumeration and text block 3; string, integer, non-negative integer, decimal
        /// and double 4; shares 5; percent 6; date-time 7.
        /// </summary>
        public int ElementType
        {
            get
            {
                // Stays 0, so any XsdType not listed below yields the same code as an abstract
                // node.
                int i = 0;
                if (IsAbstract)
                {

                    //Описание - I
                    return 0;
                }
                else
                {
                    switch (ElType)
                    {

                        // Boolean and date deliberately share code 1.
                        case XsdType._boolean:
                            //Флаг - B
                            return 1;

                        case XsdType._date:
                            //Дата - D, xbrli:dateItemType
                            return 1;
                        case (XsdType._datetime):
                            //Дата+Время - D, dtr-types:dateTimeWithoutTZRequired, dtr-types:dateTimeWithOptionalTZRequired
                            return 7;
                        case XsdType._monetary:
                            // Сумма - N, xbrli:monetaryItemType
                            return 2;
                        // The empty cases fall through, so these five types all return 4.
                        case XsdType._string:
                        //Строка - S, xbrli:stringItemType
                        case XsdType._integer:
                        case XsdType._nonnegativeIntegerType:
                        //Целое - I, xbrli:integerItemType, xbrli:nonNegativeIntegerItemType
                        case XsdType._decimal:
                        // Число - N, xbrli:decimalItemType
                        case XsdType._double:
                            return 4;
                        case XsdType._shares:
                            //Кол-во - N
                            return 5;
                        case XsdType._percent:
                            //Процент - N
                            return 6;
                        case XsdType._enumeration:
                            return 3;
                        case XsdType._textBlockItemType:
                            return 3;

                        default:
                            break;
                    }
                    return i;
                }
            }
        }

        public TreeViewItem Parent { get; set; }

        public bool IsMember { get; set; }
        public bool IsDefaultMember { get; set; }
        public bool IsMemberParent { get; set; }
        public bool IsMemberTyped { get; set; }
        public string AxisName { get; set; }
        public string AxisNamespace { get; set; }

        public bool IsLineItem
        {
            get { return Fact.IsLineItem; }
            set { Fact.IsLineItem = value; }
        }

        public bool IsTyped
        {
            get { return Fact.IsTyped; }
            set { Fact.IsTyped = value; }
        }

        public ContextElement ContextElement
        {
            get { return Fact.ContextElement; }
            set { Fact.ContextElement = value; }
        }

        public bool IsAbstract
        {
            //Свойство для установки признака абстрактности
            get { return _isAbstract; }
            set
            {
                // Clearing the date happens only when turning abstract on. Turning it off does not
                // restore a date.
                _isAbstract = value;

                if (_isAbstract)
                {
                    //Если абстрактность установлена, то сбрасываем дата - очищаем для него поля
                    ReportDate = null;
                }
                OnPropertyChanged(new PropertyChangedEventArgs("IsAbstract"));
            }

        }

        public bool IsMonetary
        {
            get
            {
                // Reads the field directly, so an abstract node is never monetary whatever its
                // ElType.
                if (_isAbstract)
                    return false;
                return Fact.ElType == XsdType._monetary;
            }
        }

        public bool IsExclusion { get; set; }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Expansion is refused while children are not loaded, unless the node is a line
                // item. The field is forced to false and the change is still raised, so a bound
                // control that toggled itself open snaps back.
                if (value && !IsNodeFilled && !IsLineItem)
                {
                    //Раскрыто, но дочерние элементы еще не подгружены
                    isExpanded = false;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
                }
                else if (value != isExpanded)
                {
                    // Previous state is recorded only on a real change, not when expansion is
                    // refused above.
                    PreviousStateIsExpanded = isExpanded;
                    isExpanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }

        public bool PreviousStateIsExpanded { get; set; }

        public bool IsEditable
        {
            get
            {
                return !IsAbstract;
            }
        }

        public bool IsNodeForTypedMembers { get; set; }

        /// <summary>
        /// формат проставлен
        /// </summary>
        public bool IsFormatTypeSelected => !IsAbstract && Fact.FormatType != null;

        /// <summary>
        /// Hidden only when a format is chosen and the value is text. With no format, or a non-text
        /// value, it stays visible.
        /// </summary>
        public bool IsFormatTypeSelectedVisible => !IsFormatTypeSelected || !(Fact?.Value?.ElementType == ValueType.Text);
        
        public string TypedDomainRef { get; set; }
        public string TypedDomainRefNmsp { get; set; }
        public string PreferredLabelRole
        {
            get { return Fact.PreferredLabelRole; }
            set { Fact.PreferredLabelRole = value; }
        }
        public XsdPeriodType PeriodType
        {
            get { return Fact.PeriodType; }
            set { Fact.PeriodType = value; }
        }

        /// <summary>
        /// Порядковый номер элемента в дереве (высчитывается при заполнении дерева)
        /// </summary>
        public int NumberInTree { get; set; }
        #region validations
        public bool IsNotAbstarctAndInstantEnabled
        {
            get
            {
                bool res = (!IsAbstract && PeriodType == XsdPeriodType.instant);
                return res;
            }
        }
        public bool IsNotAbstarctAndDurationEnabled
        {
            get
            {
                bool res = (!IsAbstract && PeriodType == XsdPeriodType.duration);
                return res;
            }
        }
        #endregion

        /// <summary>
        /// Built once and cached. It also fills Fact.KeyPathWithoutDate and Fact.KeyPath as a side
        /// effect.
        /// </summary>
        public string AxisMemberId
        {
            get
            {
                if (!axisMemberIdFilled)
                {
                    string result = string.Empty;

                    // Abstract nodes get a null path and fall to the short form, prefix + "_" +
                    // name.
                    if (AxisesWithMembersPath != null)
                    {
                        StringBuilder sb = new StringBuilder();

                        //Упорядочили - сначала не типизированные, затем по именам измерений, затем по именам доменов
                        var orderedByDimenstionAndDomain = _axisesWithMembersPath.OrderBy(r => r.IsTyped)
                                                                                 .ThenBy(r => r.AxisNamespace)
                                                                                 .ThenBy(r => r.AxisName)
                                                                                 .ThenBy(r => r.ElementNamespace)
                                                                                 .ThenBy(r => r.ElementName)
                                                                                 .ToList();

                        int cnt = orderedByDimenstionAndDomain.Count();
                        for (int i = 0; i < cnt; i++)
                        {
                            // Each entry appends axisNs:axis, code 1, memberNs:member, code 1,
                            // typedNs:typedRef, code 2. For axis a:Ax, member a:M and no typed
                            // ref, the entry is "a:Ax", code 1, "a:M", code 1, ":", code 2; null
                            // parts append nothing. The node's own "prefix_name" follows the last
                            // entry.
                            var axisWithMember = orderedByDimenstionAndDomain[i];
                            sb.Append(axisWithMember.AxisNamespace);
                            sb.Append(DELIMITER_BETWEEN_NMSP_AND_NAME);
                            sb.Append(axisWithMember.AxisName);
                            sb.Append(DELIMITER_BETWEEN_AXIS_AND_MEMBER);
                            sb.Append(axisWithMember.ElementNamespace);
                            sb.Append(DELIMITER_BETWEEN_NMSP_AND_NAME);
                            sb.Append(axisWithMember.ElementName);
                            sb.Append(DELIMITER_BETWEEN_AXIS_AND_MEMBER);
                            sb.Append(axisWithMember.TypedDomainRefNamespace);
                            sb.Append(DELIMITER_BETWEEN_NMSP_AND_NAME);
                            sb.Append(axisWithMember.TypedDomainRef);
                            sb.Append(DELIMITER_BETWEEN_AXISES_WITH_MEMBERS);
                        }
                        sb.Append(NamespacePrefix);
                        sb.Append("_");
                        sb.Append(NameForInstance);

                        result = sb.ToString();
                    }
                    else
                    {
                        result = NamespacePrefix + "_" + NameForInstance;
                    }

                    //Заполняем строку для выделения уникальных:
                    Fact.KeyPathWithoutDate = result;

                    // Instant facts with a date get ":" plus the date as day, month and four-digit
                    // year. Duration facts and undated instants share the dateless key.
                    if (Fact.PeriodType == XsdPeriodType.instant && ReportDate.HasValue)
                        result = result + DELIMITER_BETWEEN_NMSP_AND_NAME + ReportDate.Value.ToString("ddMMyyyy");
                    Fact.KeyPath = result;
                    axisMemberId = result;
                    axisMemberIdFilled = true;
                }
                return axisMemberId;
            }
        }



        /// <summary>
        /// Abstract nodes return null. A non-empty cached list is reused, while an empty one is
        /// rebuilt on every read.
        /// </summary>
        public List<AxisWithMember> AxisesWithMembersPath
        {
            get
            {
                if (IsAbstract)
                    return null;
                else if (_axisesWithMembersPath.Any())
                    return _axisesWithMembersPath;
                else
                {
                    _axisesWithMembersPath = new List<AxisWithMember>();
                    AddAxisWithMember(this);

                    return _axisesWithMembersPath;
                }
            }
        }

        /// <summary>
        /// Walks up from the node while each parent is a member or a line item. The walk ends at
        /// the first parent that is neither. Each visited node must have a non-null Parent.
        /// </summary>
        private void AddAxisWithMember(TreeViewItem item)
        {
            if (item.Parent.IsMember || item.Parent.IsLineItem)
            {
                // Line-item parents add nothing but keep the walk going, so members above them
                // still count.
                if (!item.Parent.IsLineItem)
                {
                    // Only the first member met for an axis is kept. Since the walk goes upward,
                    // the nearest ancestor member wins. Default members are never added.
                    if (_axisesWithMembersPath.FirstOrDefault(i => i.AxisNamespace == item.Parent.AxisNamespace && i.AxisName == item.Parent.AxisName) == null
                        && !item.Parent.IsDefaultMember)
                    {
                        _axisesWithMembersPath.Add(new AxisWithMember()
                        {
                            AxisName = item.Parent.AxisName,
                            AxisNamespace = item.Parent.AxisNamespace,
                            ElementName = item.Parent.NameForInstance,
                            ElementNamespace = item.Parent.NamespacePrefix,
                            TypedDomainRef = item.Parent.TypedDomainRef,
                            TypedDomainRefNamespace = item.Parent.TypedDomainRefNmsp
                        }
                            );
                    }
                }

                AddAxisWithMember(item.Parent);

            }

        }

        /// <summary>
        /// Fills this node's children once. It does nothing if they are already loaded.
        /// </summary>
        public void ReLoadChildrenNode(TreeViewTaxonomyBuilder builder, CancellationToken token)
        {
            lock (lockObj)
            {
                if(IsNodeFilled)
                {
                    return;
                }

                //Только для первого уровня дерева
                if (!IsFirstLevelTreeElement && !IsSecondLevelTreeElement && !IsMember)
                    return;
                try
                {
                    // A member parent keeps its existing children. The builder's output is then
                    // added alongside them.
                    if (!IsMemberParent)
                        Children.Clear();
                    // First-level nodes are filled from presentation data. Second-level and member
                    // nodes get a child tree built from their taxonomy, presentation and
                    // definition.
                    if (IsFirstLevelTreeElement)
                        builder.FillPresentationNode(this, token);
                    else if (IsSecondLevelTreeElement || IsMember)
                        builder.CreateChildTree(MyTaxonomy,
                                                MyPresentationBO,
                                                this,
                                                MyDefinition, token);
                    IsNodeFilled = true;
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed. IsNodeFilled stays false, so a later
                    // expansion tries again.
                    Logger.Log.Error("ReLoadChildrenNode", ex);
                }
                finally
                {
                    // Runs even after a successful fill. A cancelled load is discarded and
                    // replaced by a single placeholder, so the next expansion reloads.
                    if (token.IsCancellationRequested)
                    {
                        Children.Clear();
                        // The placeholder keeps the expand arrow visible. ChildrenCollection.Add
                        // gives it NumberInTree 0.
                        Children.Add(TreeViewTaxonomyBuilder.CreateEmptyNodeForArrowToBeShown());
                        IsNodeFilled = false;
                    }
                }
            }
            
        }

        /// <summary>
        /// Runs without taking lockObj. Empty or null child lists are left alone and IsNodeFilled
        /// is not touched.
        /// </summary>
        public void UnLoadChildrenNode()
        {
            if (Children != null && Children.Count > 0)
            {
                Children.Clear();
                Children.Add(TreeViewTaxonomyBuilder.CreateEmptyNodeForArrowToBeShown());
                IsNodeFilled = false;
            }            
        }
        #region IDataErrorInfo
        /// <summary>
        /// No validation errors are ever reported, for the whole item or for any column.
        /// </summary>
        public string Error => "";
        public string this[string columnName] => "";
        public bool IsEnum2EnumerationSetItemType { get => ElType == XsdType._enumeration2EnumerationSetItemType; }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so code outside the class can raise notifications too. Properties that delegate
        /// to Fact raise none themselves.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        #endregion

    }


}
