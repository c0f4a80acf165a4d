/*
 * Supplies the members of open aspect nodes (typed dimensions, explicit dimensions and periods)
 * for a table being built over an XBRL taxonomy. It also evaluates the taxonomy's parameters for
 * XPath expressions, once, on first use. GetOpenAspects first finds the axis of the nearest
 * breakdown above the requesting node and asks the shared context's tuple creator to register
 * tuples for that node. It then reads the stored tuples for the selected table role and Z headers
 * and turns each one into an aspect. When nothing is found and auxiliary elements are enabled, it
 * builds a single member from the taxonomy instead. All of this depends on the context passed to
 * the constructor: its selected role, Z headers, stored tuples, closed-dimension manager and
 * filter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommunityToolkit.Mvvm.DependencyInjection;
using Ionic.Zip;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.Filters;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XPath2ExpressionNet;
using XbrlConverter.Services;
using System.Net.Http.Headers;

namespace XbrlConverter.Model
{
    /// <summary>
    /// An InformationProvider whose open-aspect members come from tuples held in the converter
    /// context. When no tuple yields a member, it can fall back to one member built from the
    /// taxonomy.
    /// </summary>
    public class XBRLConvetrerInformationProviderXlsx : InformationProvider
    {
        /// <summary>
        /// Shared converter state. It is read for the selected table role, selected Z headers,
        /// stored tuples, closed-dimension manager and filter, and it is written through its tuple
        /// creator.
        /// </summary>
        protected IXBRLConverterContext _ctx;
        /// <summary>
        /// Resolved from the default service locator when the instance is created, before the
        /// constructor body runs. It is used only to report parameters that fail to evaluate.
        /// </summary>
        protected ILogService _log = Ioc.Default.GetService<ILogService>();
        /// <summary>
        /// When true, GetOpenAspects adds one generated member if stored tuples yield nothing, so
        /// an open aspect node does not come back empty.
        /// </summary>
        protected bool addAuxElements;

        /// <summary>
        /// Only stores its arguments. No taxonomy or context work happens until GetOpenAspects or
        /// Parameters is called.
        /// </summary>
        public XBRLConvetrerInformationProviderXlsx(ITaxonomyXBRL taxonomy, IXBRLConverterContext ctx, IExpressionFactory expressionFactory, IExpressionContextFactory expressionContextFactory, bool addAuxElements = true)
        {
            _ctx = ctx;
            this.addAuxElements = addAuxElements;
            Taxonomy = taxonomy;
            _expressionFactory = expressionFactory;
            _expressionContextFactory = expressionContextFactory;
        }

        /// <summary>
        /// Returns the members to show under the open aspect named aspectName below parentNode,
        /// ordered by their Sort value. The parent may be an aspect node, a plain node or a
        /// breakdown. Each of these kinds registers tuples and selects them in its own way, as the
        /// branches below show.
        /// </summary>
        public override List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode)
        {
            // Set here only for Node parents. For a breakdown parent it stays null, and that null
            // becomes the parent id of any generated fallback member.
            string? parentId = null;
            if ((parentNode as Node) is Node parentAsNode)
                parentId = parentAsNode.IdNode;

            // Concept, entity identifier and unit open aspects are rejected outright. Only periods
            // and dimensions are handled below.
            if (aspectName == "concept" || aspectName == "entityIdentifier" || aspectName == "unit")
                throw new NotImplementedException("Не поддерживается " + aspectName);

            var result = new List<TupleOpenAspectNodeSort>();

            // Without a selected table role there is nothing to look up. An empty list is returned
            // before any tuples are registered, and no fallback members are added.
            if (_ctx.SelectedTableRole == null)
                return new List<TupleOpenAspectNode>();

            //Пробегаем по иерархии компоновок вверх и ищем родительскую ось
            var currParentNode = parentNode;
            bool found = false;
            Axis parentAxis = Axis.Y;

            // The walk starts at parentNode itself, so a breakdown parent supplies its own axis;
            // otherwise the first breakdown ancestor does. Y is only the initial value and is
            // replaced whenever a breakdown is found.
            while (currParentNode != null)
            {
                if ((currParentNode as Breakdown) is Breakdown breakdown)
                {
                    parentAxis = breakdown.Axis;
                    found = true;
                    break;
                }

                currParentNode = currParentNode.Parent;
            }

            // A node with no breakdown above it cannot be placed on an axis, so the method fails
            // here instead of guessing one.
            if (!found)
            {
                throw new Exception("Не найдена ось для получения кортежей при построении таблицы");
            }

            // Plain nodes register tuples keyed by their own id. Aspect nodes match neither branch
            // and register nothing; they only read tuples already stored. In every call, the
            // selected Z headers are passed for X and Y axes and null for the Z axis.
            if (parentNode is Node && !(parentNode is AspectNode))
            {
                _ctx.TupleInstanceCreator.AddToTups(
                    _ctx.SelectedTableRole,
                    parentAxis,
                    _ctx,
                    parentAxis != Axis.Z ? _ctx.SelectedZHeaders : null,
                    parentId
                );
            }
            else if (parentNode is Breakdown pbd)
            {
                // For a breakdown parent, the breakdowns sharing its parent are narrowed to those
                // on the same axis and taken in Order.
                var breakdownsWithSameParent = pbd.Parent.Children.Where(p => p is Breakdown).Select(p => p as Breakdown);
                Breakdown lastBd = null;
                foreach (var bd in breakdownsWithSameParent.Where(p => p.Axis == pbd.Axis).OrderBy(p => p.Order))
                {
                    if (bd == pbd)
                        break;

                    // lastBd is assigned only while still null, so it ends up as the first
                    // same-axis sibling ordered before pbd. For example, siblings with Order 1, 2
                    // and 3, with pbd at 3, give the one with Order 1. If pbd itself comes first,
                    // lastBd stays null.
                    if (lastBd == null)
                        lastBd = bd;
                }

                if (lastBd != null)
                {
                    // Tuples are registered once for each closed leaf of that earlier breakdown,
                    // keyed by the leaf's id. Leaves that are not ClosedNode are skipped.
                    foreach(var leaf in GetLeaves(lastBd).Where(l => l is ClosedNode).Select(l => l as ClosedNode))
                    {
                        _ctx.TupleInstanceCreator.AddToTups(
                            _ctx.SelectedTableRole,
                            parentAxis,
                            _ctx,
                            parentAxis != Axis.Z ? _ctx.SelectedZHeaders : null,
                            leaf.IdNode
                        );
                    }
                }
                else
                {
                            // With no earlier breakdown on the same axis, tuples are registered
                            // once with no parent id.
                            _ctx.TupleInstanceCreator.AddToTups(
                                _ctx.SelectedTableRole,
                                parentAxis,
                                _ctx,
                                parentAxis != Axis.Z ? _ctx.SelectedZHeaders : null,
                                null
                            );
                }
            }

            TableTuples? tableTuples = null;
            // From the groups stored for the role, the first match is used. For a Z request, any
            // Z-axis group matches. Otherwise the group must be on the same axis and have Z
            // headers equal to the selected ones, or no Z headers when none are selected. With no
            // match, no tuples are read.
            if (_ctx.TableTuples.Keys.Contains(_ctx.SelectedTableRole))
            {
                var trTups = _ctx.TableTuples[_ctx.SelectedTableRole];
                if(_ctx.SelectedZHeaders != null)
                    tableTuples = trTups.Where(p => (parentAxis == Axis.Z && p.Axistype == Axis.Z) || (parentAxis == p.Axistype && (p.AxisZ?.Equals(_ctx.SelectedZHeaders) ?? false))).FirstOrDefault();
                else
                    tableTuples = trTups.Where(p => (parentAxis == Axis.Z && p.Axistype == Axis.Z) || (parentAxis == p.Axistype && p.AxisZ == null)).FirstOrDefault();
                if (tableTuples != null)
                {
                    // Root member is the fallback key when the aspect node's id is not found as
                    // the Member2 of any tuple.
                    var tupleMember = TupleMember.RootTupleMember; 
                    var tuples = new HashSet<TableTuple>();
                    if ((parentNode as AspectNode) is AspectNode parentNodeAsAspect)
                    {
                        parentId = parentNodeAsAspect.IdNode;
                        // For an aspect node parent, this finds the tuple that produced the node,
                        // whose Member2 id equals the node id. That Member2 then becomes the
                        // Member1 key for the child lookup, so nested open aspects chain from
                        // tuple to tuple.
                        var tupOfParent = tableTuples.GetTuplesByMember2Id(parentId).FirstOrDefault();
                        if (tupOfParent != null)
                            tupleMember = tupOfParent.Member2;
                        tuples = tableTuples.GetTuplesByMember1Id(tupleMember.Id).GetTuplesByAspect(aspectName);
                    }
                    else if ((parentNode as Node) is Node parentNodeAsNode)
                    {
                        parentId = parentNodeAsNode.IdNode;
                        // A plain node's id is used directly as the Member1 key, matching the id
                        // it registered tuples under above.
                        tuples = tableTuples.GetTuplesByMember1Id(parentId).GetTuplesByAspect(aspectName);
                    }
                    else if (parentNode is Breakdown)
                    {
                        // A breakdown parent takes every tuple in the group whose Member2 matches
                        // the aspect by dimension QName or by aspect name, whatever its Member1
                        // is.
                        tuples = tableTuples
                            .GetTuplesList()
                            .Where(t => t.Member2.DimensionQname == aspectName || t.Member2.AspectName == aspectName)
                            .ToHashSet();
                    }

                    foreach (var tup in tuples)
                    {
                        //Типизированный аспект
                        if (tup.Member2 is TupleMemberTyped member2Typed)
                        {
                            // The typed value is wrapped in a new XML element. The element is
                            // named after the typed domain concept, found by resolving the
                            // dimension concept's TypedDomainRef, and the first Concept among the
                            // resolved elements is used.
                            var doc = new XmlDocument();
                            
                            var dimQname = aspectName.GetQname();
                            var concept = Taxonomy.GetConceptByQname(dimQname);
                            var elemsOfHref = Taxonomy.GetElementByHref(concept.TypedDomainRef);
                            XmlQualifiedName? domainQname = null;
                            foreach (var hrefElem in elemsOfHref)
                            {
                                if (hrefElem is Concept elemAsConcept)
                                {
                                    domainQname = elemAsConcept.Qname;
                                    break;
                                }

                            }

                            // A domain reference that resolves to no concept is treated as an
                            // error rather than as a skipped member.
                            if (domainQname == null)
                                throw new Exception("Не найдено имя элемента для домена " + concept.TypedDomainRef);

                            var elem = doc.CreateElement(domainQname.Name, domainQname.Namespace);
                            elem.AppendChild(doc.CreateTextNode(member2Typed.MemberValue));

                            result.Add(new TupleOpenAspectNodeSort(
                                new AspectTypedDimension(
                                    this,
                                    member2Typed.DimensionQname.GetQname(),
                                    false,
                                    elem,
                                    null,
                                    parentNode
                                ),
                                member2Typed.Id,
                                tup.Member1.Id,
                                member2Typed.ForDataEntry,
                                member2Typed.MemberValue
                            ));
                        }
                        //Явный аспект
                        else if (tup.Member2 is TupleMemberExplicit member2Explicit)
                        {
                            //Проверка фильтрации
                            var aspectNode = Utility.GetAspectNode4Filter(parentNode, aspectName);

                            // A stored explicit member is kept only if it passes every filter on
                            // the aspect node that the lookup returns. When the lookup returns
                            // null, the member is kept unfiltered.
                            bool addToResult = true;
                            if(aspectNode != null)
                            {
                                var aspect = new AspectExplicitDimension(this, member2Explicit.DimensionQname.GetQname(), false, member2Explicit.MemberQname.GetQname(), null, parentNode);
                                foreach (var filterTuple in aspectNode.Filters)
                                {
                                    bool checkResult = filterTuple.Item1.CheckAspect(aspect);
                                    // Each filter's check, inverted when the filter is marked
                                    // as negating, is combined with the running result, so a
                                    // member must pass every filter.
                                    addToResult = addToResult && (filterTuple.Item2 ? !checkResult : checkResult);
                                }
                            }

                            if (addToResult)
                            {
                                // The closed dimension for this role supplies the member's target
                                // role, which is null when GetMember does not find the member.
                                var closedDimension = _ctx.ClosedDimMembersManager.GetClosedDimension(member2Explicit.DimensionQname.GetQname(), _ctx.SelectedTableRole, aspectNode, this);
                                var targetRole = closedDimension.GetMember(member2Explicit.MemberQname.GetQname())?.TargetRole;

                                var concept = Taxonomy.GetConceptByQname(member2Explicit.MemberQname.GetQname());
                                
                                // The display text is the first Russian label with the standard
                                // label role for the member concept, or an empty string when there
                                // is none.
                                var label = Taxonomy.GetLabelByHref(concept.href, "ru", "http://www.xbrl.org/2008/role/label", "http://www.xbrl.org/2008/role/link", "http://xbrl.org/arcrole/2008/element-label").FirstOrDefault() ?? "";
                                result.Add(new TupleOpenAspectNodeSort(new AspectExplicitDimension(this, member2Explicit.DimensionQname.GetQname(), false, member2Explicit.MemberQname.GetQname(), null, parentNode, targetRole), member2Explicit.Id, tup.Member1.Id, member2Explicit.ForDataEntry, label));
                            }
                        }
                        //Аспект открытого дата-периода
                        else if (tup.Member2 is TupleMemberPeriodInstant member2Instant)
                        {
                            // An instant member becomes an xs:date literal: a stored value D gives
                            // xs:date('D'). The raw date string is passed along as the entry's
                            // text.
                            result.Add(new TupleOpenAspectNodeSort(new AspectPeriod(this, new AspectPeriodInstant(this, "xs:date('" + member2Instant.Date + "')"), parentNode),
                                member2Instant.Id, tup.Member1.Id, member2Instant.ForDataEntry, member2Instant.Date
                            ));
                        }
                        //Аспект интервала
                        else if (tup.Member2 is TupleMemberPeriodDuration member2Duration)
                        {
                            // A duration passes its start and end as two xs:date literals, and its
                            // text joins the two raw dates with a hyphen.
                            result.Add(new TupleOpenAspectNodeSort(new AspectPeriod(this, new AspectPeriodDuration(this, "xs:date('" + member2Duration.DateStart + "')", "xs:date('" + member2Duration.DateEnd + "')"), parentNode),
                                member2Duration.Id, tup.Member1.Id, member2Duration.ForDataEntry, member2Duration.DateStart + "-" + member2Duration.DateEnd
                            ));
                        }
                    }
                }
            }
            
            //Добавляем вспомогательные элементы, если список пустой
            if(addAuxElements && result.Count == 0)
            {
                //Период
                if (aspectName == "period")
                {
                    // Period fallback: a single instant at DateTime.MinValue, formatted
                    // yyyy-MM-dd. It gets a fresh GUID as its id and true in the position where
                    // stored tuples pass ForDataEntry.
                    result.Add(new TupleOpenAspectNodeSort(new AspectPeriod(this, new AspectPeriodInstant(this, "xs:date('" + DateTime.MinValue.ToString("yyyy-MM-dd") + "')"), parentNode),
                        Guid.NewGuid().ToString(), parentId, true, DateTime.MinValue.ToString("yyyy-MM-dd")
                    ));
                }
                //Типизированный измерение
                else
                {
                    // Any other aspect name is treated as a dimension QName. A non-empty
                    // TypedDomainRef marks the dimension as typed; otherwise it is handled as
                    // explicit in the else branch.
                    var dimQname = aspectName.GetQname();
                    var concept = Taxonomy.GetConceptByQname(dimQname);

                    if (concept.TypedDomainRef != null && !concept.TypedDomainRef.Equals(string.Empty))
                    {
                        // Built the same way as a stored typed member, except that the literal
                        // "test" is both the element's text and the entry's text.
                        var doc = new XmlDocument();
                        
                        var elemsOfHref = Taxonomy.GetElementByHref(concept.TypedDomainRef);
                        XmlQualifiedName? domainQname = null;
                        foreach (var hrefElem in elemsOfHref)
                        {
                            if (hrefElem is Concept elemAsConcept)
                            {
                                domainQname = elemAsConcept.Qname;
                                break;
                            }

                        }

                        if (domainQname == null)
                            throw new Exception("Не найдено имя элемента для домена " + concept.TypedDomainRef);

                        var elem = doc.CreateElement(domainQname.Name, domainQname.Namespace);
                        elem.AppendChild(doc.CreateTextNode("test"));

                        result.Add(new TupleOpenAspectNodeSort(
                                new AspectTypedDimension(
                                    this,
                                    dimQname,
                                    false,
                                    elem,
                                    null,
                                    parentNode
                                ),
                                Guid.NewGuid().ToString(),
                                parentId,
                                true,
                                "test"
                            ));
                    }
                    //Явный измерение
                    else
                    {
                        //Ищем домен для измерения
                        var defLinks = Taxonomy.LinksByRole.Keys;
                        // Explicit fallback: searches the definition links of every role for a
                        // locator of the dimension concept. It adds the first member that passes
                        // the filters and then stops.
                        var aspectNode = Utility.GetAspectNode4Filter(parentNode, aspectName);
                        // Set once a member has been added. Every loop level checks it and breaks,
                        // so at most one explicit member is generated.
                        bool lookingForFirst = false;


                        foreach (var role in defLinks)
                        {
                            //Берем определения
                            var defLink = Taxonomy.GetTaxonomyLinkByRole(role).Where(p => p.link is definitionLink);

                            foreach (var link in defLink)
                            {
                                //Ищем локатор с id искомого измерения/аспекта
                                var locators = Taxonomy.GetLocatorByHref(link, concept.href);

                                if (locators.Any())
                                {
                                    foreach (var loc in locators)
                                    {
                                        //Проверяем, есть ли все-таки в этом определении искомое измерение
                                        var mainLink = link;
                                        // A hypercube-dimension arc that points to this locator
                                        // and carries a targetRole sends the search into that
                                        // role. The first definition link of that role is used, or
                                        // the current link if the role has none.
                                        var mainHypercube =
                                            ((GenericElement)link)
                                            .Children
                                            .Where(p => p is DefinitionArc)
                                            .Select(p => p as DefinitionArc)
                                            .Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/hypercube-dimension" && p.to == loc.label && !string.IsNullOrEmpty(p.targetRole))
                                            .FirstOrDefault();

                                        //Если есть, то берем новое определение
                                        if (mainHypercube != null)
                                        {
                                            mainLink = Taxonomy.GetTaxonomyLinkByRole(mainHypercube.targetRole).Where(p => p.link is definitionLink).FirstOrDefault() ?? link;
                                        }

                                        // Arcs starting at the dimension locator are read from the
                                        // chosen link, and only dimension-domain arcs are followed
                                        // to domains.
                                        var arcs = Taxonomy.GetArcByStartLabel(mainLink, loc.label);

                                        if (arcs != null && arcs.Any())
                                        {
                                            foreach (var arc in arcs.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain"))
                                            {
                                                var elems = Taxonomy.GetElementByLabelInsideLink(mainLink, arc.to);

                                                foreach (var elem in elems)
                                                {
                                                    if (elem is Locator locElem)
                                                    {
                                                        //Берем домен, если моя заглушка (фиктивное измерение) или измерение еще не найдено
                                                        if (!lookingForFirst)
                                                        {
                                                            // First choice is a member reached by a
                                                            // domain-member arc from the domain; the first one
                                                            // that passes the aspect node's filters is taken.
                                                            var arcs2 = Taxonomy.GetArcByStartLabel(mainLink, locElem.label);
                                                            if (arcs2 != null && arcs2.Any())
                                                            {
                                                                foreach (var arc2 in arcs2.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member"))
                                                                {
                                                                    var elems2 = Taxonomy.GetElementByLabel(mainLink, arc2.to);
                                                                    foreach (var elem2 in elems2)
                                                                    {
                                                                        if (elem2 is Concept domainByMember)
                                                                        {
                                                                            // The candidate aspect takes mainLink as its parent
                                                                            // and mainLink's role as its target role. Its label
                                                                            // is therefore also looked up for that role.
                                                                            var aspect = new AspectExplicitDimension(this, dimQname, false, domainByMember.Qname, null, mainLink, mainLink.Role);
                                                                            bool addToResult = true;
                                                                            if (aspectNode != null)
                                                                            {
                                                                                foreach (var filterTuple in aspectNode.Filters)
                                                                                {
                                                                                    bool checkResult = filterTuple.Item1.CheckAspect(aspect);
                                                                                    // The same fold as for stored explicit members: a
                                                                                    // member must pass every filter.
                                                                                    addToResult = addToResult && (filterTuple.Item2 ? !checkResult : checkResult);
                                                                                }
                                                                            }

                                                                            if (addToResult)
                                                                            {
                                                                                // Label for this member in mainLink's role, in
                                                                                // Russian, or an empty string when none is found.
                                                                                var label = Taxonomy.GetConceptLabelByHrefForRole(domainByMember.href, mainLink.Role, "ru").FirstOrDefault() ?? "";
                                                                                result.Add(new TupleOpenAspectNodeSort(aspect, Guid.NewGuid().ToString(), parentId, true, label));
                                                                                lookingForFirst = true;
                                                                                break;
                                                                            }

                                                                        }
                                                                    }

                                                                    // Stops trying further domain-member arcs once a
                                                                    // member has been added.
                                                                    if (lookingForFirst)
                                                                        break;
                                                                }
                                                            }
                                                        }

                                                        // If no domain member qualified, the domain concept
                                                        // itself is tried. This way a domain with no
                                                        // members, or whose members all fail the filters,
                                                        // can still yield an entry.
                                                        if (!lookingForFirst)
                                                        {
                                                            var elems2 = Taxonomy.GetElementByHref(locElem.href);
                                                            foreach (var elem2 in elems2)
                                                            {
                                                                if (elem2 is Concept memberNotInDomain)
                                                                {
                                                                    var aspect = new AspectExplicitDimension(this, dimQname, false, memberNotInDomain.Qname, null, mainLink, mainLink.Role);
                                                                    bool addToResult = true;

                                                                    if (aspectNode != null)
                                                                    {
                                                                        foreach (var filterTuple in aspectNode.Filters)
                                                                        {
                                                                            bool checkResult = filterTuple.Item1.CheckAspect(aspect);
                                                                            // The same filter fold as above.
                                                                            addToResult = addToResult && (filterTuple.Item2 ? !checkResult : checkResult);
                                                                        }
                                                                    }
                                                                    // Проверка по фильтру
                                                                    if (_ctx.Filter != null)
                                                                    {
                                                                        // Besides the aspect node's filters, a member marked
                                                                        // unselected in the context filter for this
                                                                        // dimension is skipped. A member that the filter
                                                                        // does not list gives null, which is not false, so
                                                                        // it is not skipped.
                                                                        var fdim = _ctx.Filter.FindDimensionByQname(dimQname);
                                                                        if (fdim != null)
                                                                        {
                                                                            if (fdim.FindExplicitMemberByQname(memberNotInDomain.Qname)?.IsSelected == false)
                                                                                continue;
                                                                        }
                                                                    }

                                                                    if (addToResult)
                                                                    {
                                                                        var label = Taxonomy.GetConceptLabelByHrefForRole(memberNotInDomain.href, mainLink.Role, "ru").FirstOrDefault() ?? "";
                                                                        result.Add(new TupleOpenAspectNodeSort(aspect, Guid.NewGuid().ToString(), parentId, true, label));
                                                                        lookingForFirst = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // These checks carry the early exit outward through the
                                        // locator, link and role loops once a member has been
                                        // found.
                                        if (lookingForFirst)
                                            break;
                                    }
                                }

                                if (lookingForFirst)
                                    break;
                            }

                            if (lookingForFirst)
                                break;
                        }
                    }
                }
            }

            // Stored and generated entries are ordered together by Sort and then returned as the
            // base TupleOpenAspectNode type.
            return result.OrderBy(p => p.Sort).Select(p => (TupleOpenAspectNode)p).ToList();
        }

        /// <summary>
        /// Collects the childless descendants of start depth-first, in child order. A start with no
        /// children is returned as its only leaf. GetOpenAspects uses it to reach the closed
        /// headers of an earlier breakdown.
        /// </summary>
        private List<IParentChild> GetLeaves(IParentChild start)
        {
            List<IParentChild> result = new();

            if (start.Children.Any())
            {
                foreach (var child in start.Children)
                {

                    if (child.Children.Any())
                    {
                        var leaves = GetLeaves(child);
                        result.AddRange(leaves);
                    }
                    else
                    {
                        result.Add(child);
                    }
                }
            }
            else
            {
                result.Add(start);
            }

            return result;
        }

        /// <summary>
        /// Evaluates the taxonomy parameters against this provider on first access and caches the
        /// result. Later reads return the same list without evaluating again.
        /// </summary>
        public override List<IExpressionVariable> Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new();
                    foreach (Parameter parameter in Taxonomy.Parameters)
                    {
                        try
                        {
                            _parameters.Add(new XPath2ExpressionVariable(parameter.Name, parameter.GetValue(this), false));
                        }
                        catch (Exception ex)
                        {
                            // A parameter that fails to evaluate is logged and left out, so the
                            // cached list can be shorter than Taxonomy.Parameters. Because the
                            // list is cached, that parameter is not tried again.
                            _log.Write($"Ошибка при вычислении параметра {parameter.Name}:", LogLevelEnum.Error, ex);
                        }
                    }
                }
                return _parameters;
            }
        }
    }
}
