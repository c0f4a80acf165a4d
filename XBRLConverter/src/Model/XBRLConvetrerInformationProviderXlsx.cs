/*
 * Supplies open-aspect members and taxonomy parameters to table rendering, taking the members from
 * the tuples stored in the data package for the selected table. GetOpenAspects first climbs from
 * the parent to the enclosing Breakdown to learn the axis. It then asks the context's
 * TupleInstanceCreator to register tuples for that axis and finds the matching TableTuples set.
 * Each tuple under the parent becomes a typed-dimension, explicit-dimension or period aspect. When
 * nothing is found and auxiliary elements are enabled, it fabricates one placeholder member so the
 * table keeps a row or column. Parameters evaluates taxonomy parameters against InstanceDocument
 * and caches the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XBRLConverter.Expression;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Aspect;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.XML.www_xbrl_org_2003_linkbase;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Провайдер информации для конвертера в excle (который берёт значения элементов таблиц из XBRL отчёта)
    /// </summary>
    public class XBRLConvetrerInformationProviderXlsx : InformationProvider
    {
        /// <summary>
        /// Данные
        /// </summary>
        protected IDataService _data;

        /// <summary>
        /// Данные
        /// </summary>
        protected IXBRLConverterContext _ctx;

        /// <summary>
        /// Сервис логирования
        /// </summary>
        protected ILogService _log = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogService>();

        /// <summary>
        /// Добавлять новые элементы когда кортеж не существует
        /// </summary>
        protected bool addAuxElements;

        /// <summary>
        /// Конструктор
        /// </summary>
        public XBRLConvetrerInformationProviderXlsx(IDataService data, IXBRLConverterContext ctx, bool addAuxElements = true)
        {
            _data = data;
            _ctx = ctx;
            this.addAuxElements = addAuxElements;
            // Taxonomy is taken from the data service at construction, but GetOpenAspects also
            // reads _data.TaxonomyInfo.Taxonomy directly for concepts and labels, so both must
            // refer to the same taxonomy.
            Taxonomy = _data.TaxonomyInfo.Taxonomy;
        }

        /// <summary>
        /// Получить open-измерения
        /// </summary>
        public override List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode)
        {
            // parentNodeId starts as the Node id when the parent is a Node; for a Breakdown parent
            // it stays null, and the tuple branches below may overwrite it.
            string parentNodeId = null;
            if (parentNode is Node n)
            {
                parentNodeId = n.IdNode;
            }
            // Concept, entity identifier and unit open aspects are rejected before any other work,
            // so callers must not request them.
            if (aspectName == "concept" || aspectName == "entityIdentifier" || aspectName == "unit")
            {
                throw new System.NotImplementedException("Не поддерживается " + aspectName);
            }

            // Candidates are collected with their sort data and ordered only at the return, so the
            // order in which the branches below add them doesn't decide the result.
            var sorts = new List<TupleOpenAspectNodeSort>();

            // Without a selected table there is no role to look tuples up by, so an empty list is
            // returned even when addAuxElements is set.
            if (_ctx.SelectedTable == null)
            {
                return new List<TupleOpenAspectNode>();
            }

            // Climbs Parent links starting from the parent node itself, so a Breakdown parent
            // matches on the first pass; the default Z is only a placeholder until a Breakdown is
            // found.
            IParentChild current = parentNode;
            bool axisFound = false;
            Axis axis = Axis.Z;
            while (current != null)
            {
                if (current is Breakdown b)
                {
                    axis = b.Axis;
                    axisFound = true;
                    break;
                }
                current = current.Parent;
            }

            // A parent with no Breakdown ancestor can't be placed on an axis, so the whole call
            // fails rather than guessing one.
            if (!axisFound) throw new System.Exception("Не найдена ось для получения кортежей при построении таблицы");

            // A plain Node (AspectNode excluded) registers tuples keyed by its own id. Z headers
            // are passed only for Y and Z axes, so X tuples are never scoped by the selected Z
            // headers.
            if (parentNode is Node && !(parentNode is AspectNode)) //Это точно узел и не акцпект
            {
                _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTable.Role, axis, axis == Axis.X ? null : _ctx.SelectedZHeaders, parentNodeId);
            }
            else if (parentNode is Breakdown pbd)
            {
                // For a Breakdown parent, sibling breakdowns on the same axis are scanned in Order
                // until this one is reached. The loop keeps the first earlier one it meets; with
                // orders 1, 2, 3 and pbd at order 3, the breakdown with order 1 is kept.
                var prevBreakdown = pbd.Parent.Children.Where(p => p is Breakdown).Select(p => p as Breakdown);
                Breakdown lastBreakdownBefore = null;
                foreach (var item in prevBreakdown.Where(p => p.Axis == pbd.Axis).OrderBy(p => p.Order))
                {
                    if (item == pbd)
                    {
                        break;
                    }
                    if (lastBreakdownBefore == null) lastBreakdownBefore = item;
                }
                // Tuples are registered once per closed leaf of that earlier breakdown, each leaf
                // id acting as a parent id; when this is the first breakdown on its axis, one
                // registration with a null parent id is made instead.
                if (lastBreakdownBefore != null)
                {
                    // Leaves that aren't ClosedNode are ignored, so an earlier breakdown with only
                    // open leaves registers nothing.
                    var leaves = GetLeaves(lastBreakdownBefore);
                    var closedLeaves = leaves.Where(l => l is ClosedNode).Select(l => l as ClosedNode);
                    foreach (var cl in closedLeaves)
                    {
                        _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTable.Role, axis, axis == Axis.X ? null : _ctx.SelectedZHeaders, cl.IdNode);
                    }
                }
                else _ctx.TupleInstanceCreator.AddToTups(_ctx.SelectedTable.Role, axis, axis == Axis.X ? null : _ctx.SelectedZHeaders, null); //Создаём обрывок дерева, чтобы не была битая таблица
            }

            List<TupleMember> parentTuple = null;
            TableTuples tt = null;

            // Only the package's tuple sets for this table's role are searched; when the role is
            // absent, the search is skipped and only the auxiliary fallback can produce members.
            if (_data.Package.TableTuples.Keys.Contains(_ctx.SelectedTable.Role))
            {
                var tts = _data.Package.TableTuples[_ctx.SelectedTable.Role];
                // The X axis takes the first tuple set of type X regardless of Z headers; other
                // axes require AxisZ to equal the selected Z headers, or to be null when none are
                // selected. The first match wins.
                if (_ctx.SelectedZHeaders != null)
                    tt = tts.Where(p =>
                    (
                    (axis == Axis.X && p.Axistype == Axis.X)
                    || axis == p.Axistype && p.AxisZ != null && p.AxisZ.Equals(_ctx.SelectedZHeaders)
                    )
                    ).FirstOrDefault();
                else
                    tt = tts.Where(p => (axis == Axis.X && p.Axistype == Axis.X) || axis == p.Axistype && p.AxisZ == null).FirstOrDefault();
                // No matching tuple set leaves sorts empty, which hands over to the auxiliary
                // fallback further down.
                if (tt != null)
                {
                    // The root member is the default parent, so an AspectNode that has no tuple of
                    // its own looks for children of the root.
                    TupleMember tupleMember1 = TupleMember.RootTupleMember;
                    var search = new List<TableTuple>();
                    if (parentNode is AspectNode an)
                    {
                        parentNodeId = an.IdNode;
                        // An AspectNode is matched through the tuple whose Member2 carries its id;
                        // that member then becomes the Member1 its children are searched under.
                        var current1 = tt.Tuples.Where(p => p.Member2.Id == parentNodeId).FirstOrDefault();
                        if (current1 != null)
                        {
                            tupleMember1 = current1.Member2;
                        }

                        search = tt.Tuples.Where(t => t.Member1.Id == tupleMember1.Id && (t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName)).ToList();
                    }
                    else if (parentNode is Node n1)
                    {
                        parentNodeId = n1.IdNode;
                        // A plain Node's children are the tuples whose Member1 id is the node id
                        // and whose Member2 names the requested aspect by dimension QName or by
                        // aspect name.
                        search = tt.Tuples.Where(t => t.Member1.Id == parentNodeId && (t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName)).ToList();
                    }
                    else if (parentNode is Breakdown bdown)
                    {
                        // A Breakdown takes every tuple of the requested aspect with no parent
                        // filter, so all levels of that aspect in the set are returned together.
                        search = tt.Tuples.Where(t => t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName).ToList();
                    }
                    // Each matched tuple is converted by the runtime type of its Member2; a member
                    // of any other type adds nothing.
                    foreach (var item in search)
                    {
                        if (item.Member2 is TupleMemberTyped tmt)
                        {
                            // A typed member is rebuilt as an element named after the first
                            // Concept found at the dimension's typed-domain href, holding the
                            // stored member value as its text.
                            XmlDocument doc = new XmlDocument();

                            var qName = aspectName.GetQname();
                            var concept = Taxonomy.GetConceptByQname(qName);
                            var tdconcept = Taxonomy.GetElementByHref(concept.TypedDomainRef);
                            XmlQualifiedName qNameSubject = null;
                            foreach (var itemC in tdconcept)
                            {
                                if (itemC is Concept c1)
                                {
                                    qNameSubject = c1.Qname;
                                    break;
                                }
                            }
                            // A typed domain that resolves to no Concept stops the whole call with
                            // an exception instead of producing an unnamed element.
                            if (qNameSubject == null) throw new System.Exception("Не найдено имя элемента для домена " + concept.TypedDomainRef);
                            var el = doc.CreateElement(qNameSubject.Name, qNameSubject.Namespace);
                            el.AppendChild(doc.CreateTextNode(tmt.MemberValue));
                            // The node carries the tuple member id, its parent's Member1 id, the
                            // stored ForDataEntry flag and the raw member value.
                            sorts.Add(new TupleOpenAspectNodeSort(new AspectTypedDimension(this, tmt.DimensionQname.GetQname(), false, el), tmt.Id, item.Member1.Id, tmt.ForDataEntry, tmt.MemberValue));
                        }
                        else if (item.Member2 is TupleMemberExplicit tme)
                        {
                            // The parent's ChildOpenAspectNode, if any, supplies the filters that
                            // explicit members must pass; with none, filterTransferValue stays
                            // true and every explicit member is kept.
                            AspectNode childOpenAspectNode = null;
                            if (parentNode is Breakdown bd) childOpenAspectNode = bd.ChildOpenAspectNode;
                            else if (parentNode is Node node) childOpenAspectNode = node.ChildOpenAspectNode;
                            bool filterTransferValue = true;
                            if (childOpenAspectNode != null)
                            {
                                var test = new AspectExplicitDimension(this, tme.DimensionQname.GetQname(), false, tme.MemberQname.GetQname());
                                foreach (var fiter in childOpenAspectNode.Filters)
                                {
                                    var apsectValue = fiter.Item1.CheckAspect(test);
                                    // A member is kept only if filterTransferValue is still true
                                    // after every filter. A filter whose Item2 is set inverts its
                                    // CheckAspect result, so a single false ends the chain.
                                    filterTransferValue = filterTransferValue && (fiter.Item2 ? !apsectValue : apsectValue);
                                }
                            }
                            if (!filterTransferValue)
                            {
                                continue;
                            }
                            // The label is looked up in Russian with the standard label role and
                            // element-label arc; a missing label becomes an empty string rather
                            // than null.
                            var qname = tme.MemberQname.GetQname();
                            var tmeconcept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(qname);
                            var label = _data.TaxonomyInfo.Taxonomy.GetLabelByHref(tmeconcept.href, "ru", "http://www.xbrl.org/2008/role/label", "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label").FirstOrDefault() ?? "";
                            sorts.Add(new TupleOpenAspectNodeSort(new AspectExplicitDimension(this, tme.DimensionQname.GetQname(), false, tme.MemberQname.GetQname()), tme.Id, item.Member1.Id, tme.ForDataEntry, label));
                        }
                        else if (item.Member2 is TupleMemberPeriodInstant tmpi)
                        {
                            // A period member is wrapped as an XPath date literal, so a stored
                            // Date D becomes xs:date('D'); a duration wraps start and end the same
                            // way and joins them with a dash for the display text.
                            sorts.Add(new TupleOpenAspectNodeSort(new AspectPeriod(this, new AspectPeriodInstant(this, "xs:date('" + tmpi.Date + "')")), tmpi.Id, item.Member1.Id, tmpi.ForDataEntry, tmpi.Date));
                        }
                        else if (item.Member2 is TupleMemberPeriodDuration tmpd)
                        {
                            sorts.Add(new TupleOpenAspectNodeSort(new AspectPeriod(this, new AspectPeriodDuration(this, "xs:date('" + tmpd.DateStart + "')", "xs:date('" + tmpd.DateEnd + "')")), tmpd.Id, item.Member1.Id, tmpd.ForDataEntry, tmpd.DateStart + "-" + tmpd.DateEnd));
                        }
                    }
                }
            }

            // The fallback fires only when addAuxElements is set and no tuple yielded a member,
            // including when the role or axis had no tuple set. Each fabricated member gets a
            // fresh GUID id, parentNodeId as its parent and is flagged for data entry.
            if (addAuxElements && sorts.Count == 0)
            {
                // The period placeholder is an instant at DateTime.MinValue, formatted yyyy-MM-dd
                // both in the date literal and in the display text.
                if (aspectName == "period") sorts.Add(new TupleOpenAspectNodeSort(new AspectPeriod(this, new AspectPeriodInstant(this, "xs:date('" + System.DateTime.MinValue.ToString("yyyy-MM-dd") + "')")), System.Guid.NewGuid().ToString(), parentNodeId, true, System.DateTime.MinValue.ToString("yyyy-MM-dd")));
                else
                {
                    var qName = aspectName.GetQname();
                    var concept = Taxonomy.GetConceptByQname(qName);
                    // A non-empty TypedDomainRef marks a typed dimension; its placeholder element
                    // is built as in the tuple branch but holds the literal text test.
                    if (concept.TypedDomainRef != null && !concept.TypedDomainRef.Equals(string.Empty)) //Типизированное измерение с заданным доменом
                    {
                        XmlDocument doc = new XmlDocument();

                        var tdconcept = Taxonomy.GetElementByHref(concept.TypedDomainRef);
                        XmlQualifiedName qNameSubject = null;
                        foreach (var itemC in tdconcept)
                        {
                            if (itemC is Concept c1)
                            {
                                qNameSubject = c1.Qname;
                                break;
                            }
                        }
                        if (qNameSubject == null) throw new System.Exception("Не найдено имя элемента для домена " + concept.TypedDomainRef);
                        var el = doc.CreateElement(qNameSubject.Name, qNameSubject.Namespace);
                        el.AppendChild(doc.CreateTextNode("test"));
                        sorts.Add(new TupleOpenAspectNodeSort(new AspectTypedDimension(this, qName, false, el), System.Guid.NewGuid().ToString(), parentNodeId, true, "test"));
                    }
                    else
                    {
                        // Otherwise the dimension is treated as explicit and the definition links
                        // of every role are searched for one member that passes the filters.
                        AspectNode childOpenAspectNode = null;
                        if (parentNode is Breakdown bd) childOpenAspectNode = bd.ChildOpenAspectNode;
                        else if (parentNode is Node node) childOpenAspectNode = node.ChildOpenAspectNode;
                        // find ends every enclosing loop once a member is added, so this fallback
                        // adds at most one explicit member, and none if no candidate passes the
                        // filters.
                        bool find = false;
                        foreach (var key in Taxonomy.LinksByRole.Keys)
                        {
                            foreach (var l1 in Taxonomy.GetTaxonomyLinkByRole(key).Where(p => p.link is definitionLink))
                            {
                                // Locators that point at the dimension concept in this link lead,
                                // through dimension-domain arcs, to the domain locators tried
                                // below.
                                var locators = Taxonomy.GetLocatorByHref(l1, concept.href);
                                if (locators.Any())
                                {
                                    foreach (var loc in locators)
                                    {
                                        var arcs = Taxonomy.GetArcByStartLabel(l1, loc.label);
                                        if (arcs != null && arcs.Any())
                                        {
                                            var arcsDomain = arcs.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain");
                                            foreach (var item in arcsDomain)
                                            {
                                                var conceptsOuter = Taxonomy.GetElementByLabelInsideLink(l1, item.to);

                                                foreach (var itemOuter in conceptsOuter)
                                                {
                                                    if (itemOuter is Locator loc1)
                                                    {
                                                        if (!find)
                                                        {
                                                            // The domain's domain-member children are tried
                                                            // first, in arc order; here only the
                                                            // ChildOpenAspectNode filters apply, not the context
                                                            // Filter.
                                                            var arcs1 = Taxonomy.GetArcByStartLabel(l1, loc1.label);
                                                            if (arcs1 != null && arcs1.Any())
                                                            {
                                                                var arc2 = arcs1.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member");
                                                                foreach (var itemC in arc2)
                                                                {
                                                                    var conceptsofdim = Taxonomy.GetElementByLabel(l1, itemC.to);
                                                                    foreach (var itemDC in conceptsofdim)
                                                                    {
                                                                        if (itemDC is Concept c)
                                                                        {
                                                                            var aed = new AspectExplicitDimension(this, qName, false, c.Qname);
                                                                            bool filterTransferValue = true;
                                                                            if (childOpenAspectNode != null)
                                                                            {
                                                                                foreach (var fiter in childOpenAspectNode.Filters)
                                                                                {
                                                                                    var apsectValue = fiter.Item1.CheckAspect(aed);
                                                                                    filterTransferValue = filterTransferValue && (fiter.Item2 ? !apsectValue : apsectValue);
                                                                                }
                                                                            }
                                                                            if (filterTransferValue)
                                                                            {
                                                                                var label = _data.TaxonomyInfo.Taxonomy.GetLabelByHref(c.href, "ru", "http://www.xbrl.org/2008/role/label", "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label").FirstOrDefault() ?? "";
                                                                                // Only the first qualifying concept is taken; the
                                                                                // break and the find checks that follow unwind every
                                                                                // loop.
                                                                                sorts.Add(new TupleOpenAspectNodeSort(aed, System.Guid.NewGuid().ToString(), parentNodeId, true, label));
                                                                                find = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                    if (find)
                                                                    {
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        if (!find)
                                                        {
                                                            // When no domain-member child qualified, the
                                                            // concepts at the domain locator's own href are
                                                            // tried, and this branch also honours the context
                                                            // Filter.
                                                            var c1 = Taxonomy.GetElementByHref(loc1.href);
                                                            foreach (var itemDC in c1)
                                                            {
                                                                if (itemDC is Concept c)
                                                                {
                                                                    var aed = new AspectExplicitDimension(this, qName, false, c.Qname);
                                                                    bool filterTransferValue = true;
                                                                    if (childOpenAspectNode != null)
                                                                    {
                                                                        foreach (var fiter in childOpenAspectNode.Filters)
                                                                        {
                                                                            var apsectValue = fiter.Item1.CheckAspect(aed);
                                                                            filterTransferValue = filterTransferValue && (fiter.Item2 ? !apsectValue : apsectValue);
                                                                        }
                                                                    }
                                                                    // A member that the context Filter lists for this
                                                                    // dimension with IsSelected false is skipped;
                                                                    // members the Filter doesn't list, or a dimension it
                                                                    // doesn't list, are kept.
                                                                    if (_ctx.Filter != null)
                                                                    {
                                                                        var itemForMeasure1 = _ctx.Filter.Dimensions.FirstOrDefault(p => p.Qname == qName);
                                                                        if (itemForMeasure1 != null)
                                                                        {
                                                                            var im = itemForMeasure1.Members.FirstOrDefault(p => p.Qname == c.Qname);
                                                                            if (im != null)
                                                                            {
                                                                                if (im.IsSelected == false)
                                                                                {
                                                                                    continue;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    if (filterTransferValue)
                                                                    {
                                                                        var label = _data.TaxonomyInfo.Taxonomy.GetLabelByHref(c.href, "ru", "http://www.xbrl.org/2008/role/label", "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label").FirstOrDefault() ?? "";
                                                                        sorts.Add(new TupleOpenAspectNodeSort(aed, System.Guid.NewGuid().ToString(), parentNodeId, true, label));
                                                                        find = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                if (find)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        if (find)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (find)
                                {
                                    break;
                                }
                            }
                            if (find)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Candidates are ordered by their Sort value and returned as the base node type.
            return sorts.OrderBy(p => p.Sort).Select(p => p as TupleOpenAspectNode).ToList();
        }

        /// <summary>
        /// Рекурсивный обход концепт
        /// </summary>
        private List<IParentChild> GetLeaves(IParentChild start)
        {
            // Collects the leaves of start depth-first; a start with no children is its own single
            // leaf, so the result is never empty.
            List<IParentChild> result = new List<IParentChild>();
            if (start.Children.Any())
                foreach (IParentChild child in start.Children)
                {
                    if (child.Children.Any())
                    {
                        // Recursion passes through inner nodes without adding them, so only
                        // childless nodes reach the result.
                        var leaf = GetLeaves(child);
                        result.AddRange(leaf);
                    }
                    else
                        result.Add(child);
                }
            else
                result.Add(start);
            return result;
        }

        /// <summary>
        /// Параметры
        /// </summary>
        public override List<IExpressionVariable> Parameters
        {
            get
            {
                // Parameters are evaluated against InstanceDocument on first access only; the
                // cached list is returned afterwards even if InstanceDocument has changed.
                if (_parameters == null)
                {
                    _parameters = new List<IExpressionVariable>();
                    foreach (var paramItem in Taxonomy.Parameters)
                    {
                        // A parameter that fails to evaluate is logged as an error and left out,
                        // so the list can be shorter than Taxonomy.Parameters.
                        try
                        {
                            _parameters.Add(new XPath2ExpressionVariable(paramItem.Name, paramItem.GetValue(InstanceDocument), false));
                        }
                        catch (System.Exception ex)
                        {
                            _log.Write($"Ошибка при вычислении параметра {paramItem.Name}:", LogLevelEnum.Error, ex);
                        }
                    }
                }
                return _parameters;
            }
        }
    }
}
