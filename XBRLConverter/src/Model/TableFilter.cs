/*
 * Builds the dimension filter for one table and keeps it in step with the filter service and
 * mediator messages. The constructor gathers the open aspect nodes, and their descendants, from
 * the X, Y and Z axes of the structural table model. FillDimensions turns each aspect other than
 * concept, entityIdentifier, unit and period into a FilterDimension. A member's selection comes
 * from the table's custom filter, then the default filter, and otherwise defaults to true. Typed
 * dimensions take their members from the package's opened dimensions, and explicit dimensions take
 * theirs from definition-linkbase arcs. User toggles go through OnSelectionChanged,
 * SaveCustomFilter writes a snapshot of every selection to the filter service, and Apply sends the
 * mediator message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using XBRLTaxonomy;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Aspect;
using XBRLConverter.Taxonomy.Filters;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.XML.www_xbrl_org_2003_linkbase;
using System.Xml;
using XBRLConverter.Taxonomy.TaxonomyRels;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Registers itself with the mediator on construction, so Dispose must be called to deregister
    /// it.
    /// </summary>
    public class TableFilter : GalaSoft.MvvmLight.ObservableObject, IDisposable, INotifyMe
    {
        /// <summary>
        /// Services are resolved from the service locator as fields initialize, so the locator must
        /// be configured before any TableFilter is created.
        /// </summary>
        protected IConfigurationService _config = CommonServiceLocator.ServiceLocator.Current.GetInstance<IConfigurationService>();
        protected IMediatorService _mediator = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediatorService>();
        protected ILogService _log = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogService>();
        protected IDataService _data = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>();
        protected IPathService _path = CommonServiceLocator.ServiceLocator.Current.GetInstance<IPathService>();
        protected IFilterService _filter = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFilterService>();

        /// <summary>
        /// The flattened open aspect nodes of all three axes, with their descendants. The
        /// constructor builds this once, and every later FillDimensions call made by Refresh reuses
        /// it.
        /// </summary>
        private List<AspectNode> openAspects = null;

        /// <summary>
        /// The handle returned by mediator registration, which Dispose uses to deregister.
        /// </summary>
        private MediatorEventWrapper eventWrapper;

        /// <summary>
        /// A new filter starts with no pending change and counts as applied.
        /// </summary>
        private bool _filterChanged = false;
        private bool _filterApplied = true;

        /// <summary>
        /// When false, Apply and the typed-member refreshes send no mediator messages, and Apply
        /// leaves FilterApplied unchanged.
        /// </summary>
        private bool notifyOnChanges;

        /// <summary>
        /// The order of steps matters here. TableUri and openAspects must be set before
        /// FillDimensions, because it looks up the custom filter by TableUri and builds dimensions
        /// from openAspects. Union drops any node that the default equality of AspectNode treats as
        /// already present on an earlier axis.
        /// </summary>
        public TableFilter(string tableUri, bool notifyOnChanges = true)
        {
            eventWrapper = _mediator.Register(this);
            TableUri = tableUri;
            Dimensions = new ObservableCollection<FilterDimension>();
            this.notifyOnChanges = notifyOnChanges;
            openAspects = GetOpenAspectNodeChildren(_data.StructuralTableModel.GetListOpenAspectNodes(Axis.X))
                .Union(GetOpenAspectNodeChildren(_data.StructuralTableModel.GetListOpenAspectNodes(Axis.Y)))
                .Union(GetOpenAspectNodeChildren(_data.StructuralTableModel.GetListOpenAspectNodes(Axis.Z))).ToList();

            // This assigns the backing field directly, so the setter's clearing of filterChanges
            // and its property notification are skipped.
            _filterChanged = false;
            // Field initializers run before this body, so filterChanges already exists when
            // FillDimensions writes to it.
            FillDimensions();
        }

        /// <summary>
        /// Collects all AspectNode descendants depth-first. Children of other types are skipped,
        /// and their subtrees are never visited. A leaf node returns an empty list.
        /// </summary>
        private List<AspectNode> GetOpenAspectNodeChildrenInt(AspectNode startAn)
        {
            // Добавляем детей аспект-узла, если такие есть
            List<AspectNode> children = startAn.Children.Where(p => p is AspectNode).Select(p => p as AspectNode).ToList();
            if (children.Any())
            {
                foreach (AspectNode child in children)
                {
                    List<AspectNode> childrenChildren = GetOpenAspectNodeChildrenInt(child);
                    // Reassigning children creates a new list, so the foreach keeps enumerating
                    // the original direct-children list and does not throw.
                    children = children.Union(childrenChildren).ToList();
                }
            }
            return children;
        }

        /// <summary>
        /// Keeps only the first node for each AspectName, then returns each kept node followed by
        /// its descendants. For example, two nodes named "d:A" on one axis contribute only the
        /// first one and its subtree.
        /// </summary>
        private List<AspectNode> GetOpenAspectNodeChildren(List<AspectNode> lan)
        {
            List<AspectNode> answer = new List<AspectNode>();
            Dictionary<string, AspectNode> aNodes = new Dictionary<string, AspectNode>();
            foreach (AspectNode an in lan)
            {
                // The first node with a given AspectName wins, and later duplicates are ignored
                // along with their children.
                if (!aNodes.Keys.Contains(an.AspectName))
                    aNodes.Add(an.AspectName, an);
            }

            // Выполняем обход всех аспект-узлов, находящихся на данной оси, и добавляем их вместе с дочерними узлами
            foreach (AspectNode an in aNodes.Values)
            {
                answer.Add(an);

                List<AspectNode> children = GetOpenAspectNodeChildrenInt(an);

                // Union keeps first-occurrence order, so each root stays ahead of its descendants.
                answer = answer.Union(children).ToList();
            }

            return answer;
        }

        /// <summary>
        /// This is the key for the table's entry in the filter service's CustomFilter.
        /// GetClosedDimMembers also uses it to rank link roles.
        /// </summary>
        public string TableUri { get; private set; }

        /// <summary>
        /// Refresh clears and rebuilds this collection.
        /// </summary>
        public ObservableCollection<FilterDimension> Dimensions { get; set; }

        /// <summary>
        /// Handles every member's SelectedChangedEvent. It keeps only the latest state for each
        /// dimension Id and member Id, marks the filter as changed, and marks it as not applied.
        /// </summary>
        public void OnSelectionChanged(FilterDimension fd, FilterMember fm)
        {
            FilterChanged = true;
            FilterApplied = false;

            Dictionary<string, bool> members = null;
            if (!filterChanges.TryGetValue(fd.Id, out members))
            {
                members = new Dictionary<string, bool>();
                filterChanges.Add(fd.Id, members);
            }
            bool val;
            // Overwrites an earlier entry, so repeated toggles of one member keep just the last
            // state.
            if (members.TryGetValue(fm.Id, out val))
                members[fm.Id] = fm.IsSelected;
            else
                members.Add(fm.Id, fm.IsSelected);
        }

        /// <summary>
        /// The message carries no data, so receivers must read the saved filter themselves.
        /// </summary>
        public void Apply()
        {
            if (notifyOnChanges)
            {
                this._mediator.Notify(MessageType.TableFilterApplied, null);
                FilterApplied = true;
            }
        }

        /// <summary>
        /// Discards unsaved toggles, because members are rebuilt from the saved custom or default
        /// filter. Resetting FilterChanged clears filterChanges and sets FilterApplied only when
        /// FilterChanged was true.
        /// </summary>
        public void Refresh()
        {
            Dimensions.Clear();
            FilterChanged = false;
            FillDimensions();
        }

        /// <summary>
        /// Does nothing unless FilterChanged is set. When it runs, it snapshots every member of
        /// every dimension, not just the toggled ones. A duplicate dimension Id or member Id makes
        /// Dictionary.Add throw.
        /// </summary>
        public void SaveCustomFilter()
        {
            if (FilterChanged)
            {
                Dictionary<string, Dictionary<string, bool>> customFilter = new Dictionary<string, Dictionary<string, bool>>();

                foreach (FilterDimension fd in Dimensions)
                {
                    Dictionary<string, bool> members = new Dictionary<string, bool>();

                    customFilter.Add(fd.Id, members);
                    foreach (FilterMember fm in fd.Members)
                    {
                        members.Add(fm.Id, fm.IsSelected);
                    }
                }

                _filter.ApplyCustomFilterChanges(TableUri, customFilter);
                Apply();
                // Clearing the flag also clears filterChanges and sets FilterApplied, even when
                // notifyOnChanges is false and Apply sent nothing.
                FilterChanged = false;
            }
        }

        /// <summary>
        /// Stores one dimension's current selections as the default, then saves the custom filter.
        /// That second step only takes effect when FilterChanged is set. A null dimension does
        /// nothing.
        /// </summary>
        public void SaveDefaultFilter(FilterDimension fd)
        {
            if (fd != null)
            {
                Dictionary<string, Dictionary<string, bool>> defaultFilter = new Dictionary<string, Dictionary<string, bool>>();

                Dictionary<string, bool> members = new Dictionary<string, bool>();
                foreach (FilterMember fm in fd.Members)
                {
                    members.Add(fm.Id, fm.IsSelected);
                }
                defaultFilter.Add(fd.Id, members);

                _filter.SetDefaultFilterChanges(defaultFilter);

                SaveCustomFilter();
            }
        }


        public CancellationToken token { get; set; }

        /// <summary>
        /// Member renames are routed to ChangeTypedDimMember, and the three data-file events
        /// rebuild typed-dimension members. Every other message type is ignored.
        /// </summary>
        public virtual void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            switch (messageType)
            {
                case MessageType.OpenDimensionMemberChanged:
                    ChangeTypedDimMember(messageData as OpenDimensionMemberChangedInfo);
                    break;

                case MessageType.ExcelFileCreated:
                case MessageType.ExcelFileExists:
                case MessageType.DataFileLoaded:
                    RefreshTypedDimMembers();
                    break;
            }
        }

        /// <summary>
        /// Splits at the last colon. For example, "ns:Axis1" gives local name "Axis1" with
        /// namespace "ns", and "a:b:c" gives "c" with namespace "a:b". A name with no colon gets an
        /// empty namespace.
        /// </summary>
        private XmlQualifiedName GetQname(string aspectNameString)
        {
            XmlQualifiedName quName = null;

            if (aspectNameString.Contains(":"))
            {
                String[] names = aspectNameString.Split(':');

                String name = names[names.Length - 1];
                String namespac = aspectNameString.Substring(0, aspectNameString.Length - name.Length - 1);
                // Создан аспект для явно заданного измерения с именем из table:value и именем префиксом из table:aspect
                quName = new XmlQualifiedName(name, namespac);
            }
            else
                quName = new XmlQualifiedName(aspectNameString);

            return quName;
        }

        /// <summary>
        /// Runs in three phases: resolve customFilter for this table, seed filterChanges from it,
        /// then build one FilterDimension per dimension aspect. The core aspects concept,
        /// entityIdentifier, unit and period are excluded in both loops.
        /// </summary>
        private void FillDimensions()
        {
            // A saved custom filter is used as the same list object held by the filter service.
            if (_filter.CustomFilter.TryGetValue(TableUri, out List<AxisFilter> filter))
            {
                customFilter = filter;
            }
            else
            {
                // With no saved custom filter, one is assembled from the defaults. Each member
                // list is copied, but the DomainInfo items in it are shared with DefaultFilter.
                customFilter = new List<AxisFilter>();
                foreach (AspectNode an in openAspects.Where(p => p.AspectName != "concept" && p.AspectName != "entityIdentifier" && p.AspectName != "unit" && p.AspectName != "period"))
                {
                    XmlQualifiedName qName = GetQname(an.AspectName);
                    IConcept concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(qName);

                    // A dimension with no default entry gets no AxisFilter, so all of its members
                    // later resolve as selected.
                    if (_filter.DefaultFilter.TryGetValue(concept.Id, out List<DomainInfo> domains))
                    {
                        customFilter.Add(new AxisFilter() { Id = concept.Id, Members = new List<DomainInfo>(domains) });
                    }
                }
            }
            // Seeds filterChanges with every saved selection, so it starts out mirroring the
            // stored filter before any toggle happens.
            foreach (AxisFilter af in customFilter)
            {
                Dictionary<string, bool> members = null;
                if (!filterChanges.TryGetValue(af.Id, out members))
                {
                    members = new Dictionary<string, bool>();
                    filterChanges.Add(af.Id, members);
                }
                foreach (DomainInfo domain in af.Members)
                {
                    bool val;
                    if (members.TryGetValue(domain.Id, out val))
                        members[domain.Id] = domain.IsSelected;
                    else
                        members.Add(domain.Id, domain.IsSelected);
                }
            }


            foreach (AspectNode an in openAspects.Where(p => p.AspectName != "concept" && p.AspectName != "entityIdentifier" && p.AspectName != "unit" && p.AspectName != "period"))
            {
                XmlQualifiedName qName = GetQname(an.AspectName);
                IConcept concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(qName);

                // Converts the concept href into the form used by OpenedDimensions.Href, so the
                // lookup below can match.
                string dimHref = Utility.GetConverterHref(concept.href);

                // This may be null, in which case IsMemberSelected treats every member as
                // selected.
                List<DomainInfo> axisFilter = GetAxisFilter(concept.Id);

                // A concept with a non-empty TypedDomainRef is a typed dimension. Any other
                // concept is handled as an explicit dimension.
                if (concept.TypedDomainRef != null && !concept.TypedDomainRef.Equals(string.Empty))
                {
                    List<IHrefElement> elements = _data.TaxonomyInfo.Taxonomy.GetElementByHref(concept.TypedDomainRef);
                    HycDimensionExt hycDim = _data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == dimHref);

                    // Uses the Russian standard label. If no label exists, the display name is
                    // null.
                    string dimName = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(concept.href, "ru", "http://www.xbrl.org/2003/role/label")?.FirstOrDefault();
                    FilterDimension fd = new FilterDimension() { DisplayName = dimName, IsTyped = true, Qname = concept.Qname, Id = concept.Id };

                    //Берем все существующие измерения для нашей открытой оси
                    if (hycDim != null)
                    {
                        fd.Members = new ObservableCollection<FilterMember>(GetOpenDimMembers(fd, hycDim));
                        foreach (FilterMember fm in fd.Members)
                        {
                            fm.IsSelected = IsMemberSelected(fm.Id, axisFilter);
                            fm.SelectedChangedEvent += OnSelectionChanged;
                        }
                    }
                    else
                        fd.Members = new ObservableCollection<FilterMember>();

                    Dimensions.Add(fd);
                }
                else
                {
                    string dimName = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(concept.href, "ru", "http://www.xbrl.org/2003/role/label")?.FirstOrDefault();

                    // Collects the link roles named by the members of explicit dimension filters.
                    // GetClosedDimMembers searches these roles before the others.
                    HashSet<string> prioritizedRoles = new HashSet<string>();
                    foreach (var filterPair in an.Filters)
                    {
                        if (filterPair.Item1 is ExplicitDimensionFilter edf)
                        {
                            foreach (MemberModel memberModel in edf.Members)
                            {
                                if (!string.IsNullOrEmpty(memberModel.Linkrole))
                                    prioritizedRoles.Add(memberModel.Linkrole);
                            }
                        }
                    }

                    //Берем все существующие измерения для нашей закрытой оси
                    FilterDimension fd = new FilterDimension() { DisplayName = dimName, IsTyped = false, Qname = concept.Qname, Id = concept.Id };
                    fd.Members = new ObservableCollection<FilterMember>(GetClosedDimMembers(fd, concept.Qname, prioritizedRoles));

                    //Добавляем нужные нам измерения
                    foreach (FilterMember fm in fd.Members.ToArray())
                    {
                        // By default each filter checks the member on this dimension. For an
                        // ExplicitDimensionFilter, the aspect is rebuilt on that filter's own
                        // dimension, so the member is tested against the dimension the filter
                        // names.
                        Aspect asp = new AspectExplicitDimension(_data.TaxonomyInfo, concept.Qname, false, fm.Qname, string.Empty);
                        bool pass_filter = true;
                        foreach (var filterPair in an.Filters)
                        {
                            Aspect aspect = asp;
                            if (filterPair.Item1 is ExplicitDimensionFilter f)
                                aspect = new AspectExplicitDimension(_data.TaxonomyInfo, f.Dimension.Qname, false, fm.Qname, string.Empty);

                            bool res = filterPair.Item1.CheckAspect(aspect);
                            // Each filter's result, inverted when the pair's second item is set,
                            // is combined with the running value, so a member must pass every
                            // filter to be kept.
                            pass_filter = pass_filter && (filterPair.Item2 ? !res : res);
                        }

                        if (pass_filter)
                        {
                            fm.IsSelected = IsMemberSelected(fm.Id, axisFilter); //doesn't fire onSelectionChanged 
                            fm.SelectedChangedEvent += OnSelectionChanged;
                        }
                        else
                        {
                            // A rejected member is dropped before any handler is attached, so it
                            // never reaches the UI or filterChanges.
                            fd.Members.Remove(fm);
                        }
                    }
                    Dimensions.Add(fd);
                }
            }
        }

        /// <summary>
        /// Finds the domain and members of an explicit dimension in the definition linkbase. It
        /// searches link roles in priority order and stops at the first locator that leads to a
        /// domain. The domain itself and its direct domain-member targets are added when their arcs
        /// are usable. The result is sorted by DisplayName.
        /// </summary>
        private List<FilterMember> GetClosedDimMembers(FilterDimension fd, XmlQualifiedName axisQname, HashSet<string> prioritizedRoles)
        {
            List<FilterMember> answer = new List<FilterMember>();

            var conceptDim = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(axisQname);

            bool isLoaded = false;

            // The ranking is 0 for a role equal to TableUri, 1 for a prioritized role and 2 for
            // all others, and OrderBy is stable. For example, with keys [r5, r9, r1], TableUri r1
            // and prioritized {r5}, the roles are searched as r1, r5, r9.
            foreach (string roleUri in _data.TaxonomyInfo.Taxonomy.LinksByRole.Keys.OrderBy(p => p == this.TableUri ? 0 : prioritizedRoles.Contains(p) ? 1 : 2))
            {
                var linksByRole = _data.TaxonomyInfo.Taxonomy.GetTaxonomyLinkByRole(roleUri);
                foreach (Link link in linksByRole.Where(p => p.link is XML.www_xbrl_org_2003_linkbase.definitionLink))
                {
                    List<Locator> locators = _data.TaxonomyInfo.Taxonomy.GetLocatorByHref(link, conceptDim.href);

                    if (locators.Any())
                    {
                        foreach (Locator loc in locators)
                        {
                            Link linkbaseLink = link;

                            // A hypercube-dimension arc that points at this dimension's locator
                            // and carries a targetRole means the domain is defined in that other
                            // role.
                            DefinitionArc defArc = link.Children.Where(p => p is DefinitionArc).Select(p => p as DefinitionArc).
                                Where(p => p.arcrole == @"http://xbrl.org/int/dim/arcrole/hypercube-dimension" && p.to == loc.label && !string.IsNullOrEmpty(p.targetRole)).FirstOrDefault();

                            if (defArc != null)
                            {
                                // If the target role has no definition link, the search falls back
                                // to the link where the locator was found.
                                linkbaseLink = _data.TaxonomyInfo.Taxonomy.GetTaxonomyLinkByRole(defArc.targetRole).Where(p => p.link is XML.www_xbrl_org_2003_linkbase.definitionLink).FirstOrDefault() ?? link;
                            }

                            // Получаем все арки, для дочерних элементов полученного локатора.
                            IOrderedEnumerable<Arc> arcs = _data.TaxonomyInfo.Taxonomy.GetArcByStartLabel(linkbaseLink, loc.label).OrderBy(p => p.order);

                            // The arcs are ordered by their order attribute, so domains are
                            // visited in arc order. The final sort by name then replaces that
                            // order.
                            if (arcs != null && arcs.Any())
                            {
                                var dimDomainArcs = arcs.Where(p => p.arcrole == @"http://xbrl.org/int/dim/arcrole/dimension-domain");

                                foreach (Arc arc in dimDomainArcs)
                                {
                                    var elements = _data.TaxonomyInfo.Taxonomy.GetElementByLabelInsideLink(linkbaseLink, arc.to);

                                    foreach (ILabeledElement el in elements)
                                    {
                                        if (el is Locator dimLoc)
                                        {
                                            // The domain concept is added only when its
                                            // dimension-domain arc is usable. Its members are
                                            // still followed either way.
                                            if (arc is DefinitionArc daelem && daelem.usable)
                                            {
                                                var hrefElements = _data.TaxonomyInfo.Taxonomy.GetElementByHref(dimLoc.href);
                                                foreach (IHrefElement ihe in hrefElements)
                                                {
                                                    if (ihe is Concept c)
                                                    {
                                                        string dimV = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(c.href, "ru", "http://www.xbrl.org/2003/role/label").FirstOrDefault();
                                                        answer.Add(new FilterMember(fd) { DisplayName = dimV, Id = c.Id, Qname = c.Qname, IsSelected = true });
                                                    }
                                                }
                                            }

                                            List<Arc> domMemArcs = _data.TaxonomyInfo.Taxonomy.GetArcByStartLabel(linkbaseLink, dimLoc.label);

                                            if (domMemArcs != null && domMemArcs.Any())
                                            {
                                                // Only direct domain-member arcs from the domain are
                                                // read, so deeper member levels are not collected.
                                                var members = domMemArcs.Where(p => p.arcrole == @"http://xbrl.org/int/dim/arcrole/domain-member");

                                                foreach (Arc memArc in members)
                                                {
                                                    if (memArc is DefinitionArc darcmem && darcmem.usable)
                                                    {
                                                        var dimElements = _data.TaxonomyInfo.Taxonomy.GetElementByLabel(linkbaseLink, memArc.to);
                                                        foreach (IElement element in dimElements)
                                                        {
                                                            if (element is Concept d)
                                                            {
                                                                string memDim = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(d.href, "ru", "http://www.xbrl.org/2003/role/label").FirstOrDefault();
                                                                string memberHref = Utility.GetConverterHref(d.href);
                                                                answer.Add(new FilterMember(fd)
                                                                {
                                                                    DisplayName = memDim,
                                                                    Id = d.Id,
                                                                    Qname = d.Qname,
                                                                    IsSelected = true
                                                                });
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // The flag is set as soon as a domain locator is
                                            // found, even if nothing was added. The remaining
                                            // elements of this locator are still processed, and
                                            // then the three breaks below end the locator, link
                                            // and role loops.
                                            isLoaded = true;
                                        }
                                    }
                                }
                            }

                            if (isLoaded)
                                break;
                        }
                    }
                    if (isLoaded)
                        break;
                }
                if (isLoaded)
                    break;
            }
            List<FilterMember> ordered = answer.OrderBy(it => it.DisplayName).ToList();
            return ordered;
        }

        /// <summary>
        /// A typed member's Id is its display name, which ChangeTypedDimMember depends on when it
        /// renames members. The result is lazy, and each enumeration creates new FilterMember
        /// objects, so callers wrap it in a collection at once.
        /// </summary>
        private IEnumerable<FilterMember> GetOpenDimMembers(FilterDimension fd, HycDimensionExt dim)
        {
            IEnumerable<FilterMember> answer = dim.Domains.OrderBy(it => it.DisplayName).Select(a => new FilterMember(fd) { DisplayName = a.DisplayName, Id = a.DisplayName, IsSelected = true });
            return answer;
        }

        /// <summary>
        /// Matches a dimension by the fragment after '#' in the Href; for example, "s.xsd#dim_X"
        /// gives "dim_X". An Href without '#' throws. Selections are reset to the saved filter, and
        /// the message carries hycDim.
        /// </summary>
        private void RefreshTypedDimMembers(HycDimensionExt hycDim)
        {
            string href = hycDim.Href.Split('#')[1];
            FilterDimension asp = Dimensions.FirstOrDefault(p => p.Id == href);
            if (asp != null)
            {
                List<DomainInfo> axisFilter = GetAxisFilter(asp.Id);

                asp.Members.Clear();
                asp.Members = new ObservableCollection<FilterMember>(GetOpenDimMembers(asp, hycDim));
                foreach (FilterMember fm in asp.Members)
                {
                    fm.IsSelected = IsMemberSelected(fm.Id, axisFilter);
                    fm.SelectedChangedEvent += OnSelectionChanged;
                }
                if (notifyOnChanges)
                    this._mediator.Notify(MessageType.TableFilterMembersChanged, hycDim);
            }
        }

        /// <summary>
        /// Rebuilds every typed dimension that matches an opened package dimension. Members whose
        /// Id existed before keep their current selection, including unsaved toggles. New members
        /// take the saved filter. One message with null data is sent when at least one dimension
        /// matched.
        /// </summary>
        private void RefreshTypedDimMembers()
        {
            bool refresh = false;
            foreach (HycDimensionExt hycDim in _data.Package.OpenedDimensions)
            {
                string href = hycDim.Href.Split('#')[1];
                FilterDimension fd = Dimensions.FirstOrDefault(p => p.Id == href);
                if (fd != null)
                {
                    // Duplicate member Ids make ToDictionary throw.
                    var prevMembersDict = fd.Members.ToDictionary(x => x.Id, x => x);
                    List<DomainInfo> axisFilter = GetAxisFilter(fd.Id);
                    fd.Members = new ObservableCollection<FilterMember>(GetOpenDimMembers(fd, hycDim));
                    foreach (FilterMember fm in fd.Members)
                    {
                        prevMembersDict.TryGetValue(fm.Id, out FilterMember fmp);
                        if (fmp != null)
                            fm.IsSelected = fmp.IsSelected;
                        else
                            fm.IsSelected = IsMemberSelected(fm.Id, axisFilter);
                        fm.SelectedChangedEvent += OnSelectionChanged;
                    }
                    refresh = true;
                }
            }
            if (notifyOnChanges & refresh)
                this._mediator.Notify(MessageType.TableFilterMembersChanged, null);
        }

        /// <summary>
        /// Renames the first member whose display name equals the old value in the dimension with
        /// the given Id. Both DisplayName and Id are updated, so a typed member's Id stays equal to
        /// its name.
        /// </summary>
        private void ChangeTypedDimMember(OpenDimensionMemberChangedInfo openDimensionMemberChangedInfo)
        {
            FilterDimension asp = Dimensions.FirstOrDefault(p => p.Id == openDimensionMemberChangedInfo.Id);
            if (asp != null)
            {
                FilterMember fm = asp.Members.FirstOrDefault(p => p.DisplayName == openDimensionMemberChangedInfo.OldValue);
                if (fm != null)
                {
                    fm.DisplayName = openDimensionMemberChangedInfo.NewValue;
                    fm.Id = openDimensionMemberChangedInfo.NewValue;
                }
            }
        }

        /// <summary>
        /// A custom filter entry for the axis takes precedence over the default filter. If neither
        /// has one, the result is null. customFilter must already be set by FillDimensions.
        /// </summary>
        private List<DomainInfo> GetAxisFilter(string axisId)
        {
            List<DomainInfo> answer = null;
            AxisFilter custom_filter = customFilter.FirstOrDefault(p => p.Id == axisId);
            if (custom_filter == null)
            {
                _filter.DefaultFilter.TryGetValue(axisId, out answer);
            }
            else
                answer = custom_filter.Members;

            return answer;
        }

        /// <summary>
        /// A missing filter, or a member not listed in it, counts as selected. For example, with
        /// filter [{m1, false}], "m1" gives false and "m2" gives true.
        /// </summary>
        private bool IsMemberSelected(string memberId, List<DomainInfo> axisFilter)
        {
            bool answer = true;

            if (axisFilter != null)
            {
                DomainInfo inf = axisFilter.Find(delegate (DomainInfo d) { return d.Id == memberId; });
                if (inf != null)
                    answer = inf.IsSelected;
                else
                    answer = true;
            }

            return answer;
        }

        /// <summary>
        /// Maps dimension Id to member Id to a selected flag. It is seeded from the saved filter,
        /// updated by toggles and cleared whenever FilterChanged becomes false.
        /// </summary>
        private Dictionary<string, Dictionary<string, bool>> filterChanges = new Dictionary<string, Dictionary<string, bool>>();
        /// <summary>
        /// FillDimensions assigns this, and it can be the filter service's own list for this table.
        /// </summary>
        private List<AxisFilter> customFilter;

        /// <summary>
        /// Setting the flag to false discards pending changes and marks the filter as applied.
        /// Setting it to true leaves FilterApplied alone, because OnSelectionChanged clears that
        /// flag itself.
        /// </summary>
        public bool FilterChanged
        {
            get => _filterChanged;
            set
            {
                if (_filterChanged != value)
                {
                    _filterChanged = value;
                    if (!_filterChanged)
                    {
                        filterChanges.Clear();
                        FilterApplied = true;
                    }
                    RaisePropertyChanged("FilterChanged");
                }
            }
        }
        /// <summary>
        /// A property that raises a notification only when the value actually changes.
        /// </summary>
        public bool FilterApplied
        {
            get => _filterApplied;
            set
            {
                if (_filterApplied != value)
                {
                    _filterApplied = value;
                    RaisePropertyChanged("FilterApplied");
                }
            }
        }

        /// <summary>
        /// Calling Dispose again does nothing, because the handle is nulled after the first
        /// deregistration.
        /// </summary>
        public void Dispose()
        {
            eventWrapper?.Deregister();
            eventWrapper = null;
        }
    }
}
