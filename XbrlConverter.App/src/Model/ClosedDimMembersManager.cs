/*
 * Builds and caches member lists for explicit XBRL dimensions, and lists of open aspect nodes for
 * tables. GetClosedDimension finds a dimension under a target role. It walks the taxonomy's
 * definition links from the dimension through dimension-domain and domain-member arcs and collects
 * member concepts with their Russian labels. It then keeps only the members that pass the aspect
 * node's filters, and the roles named by those filters are searched early. GetOpenAspects gathers
 * the aspect nodes of all three table axes with their descendants. Clear empties both
 * dictionaries, so later calls build their lists again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.Filters;
using XbrlTaxonomyNet.Aspect;

namespace XbrlConverter.Model
{
    public class ClosedDimMembersManager
    {
        /// <summary>
        /// Keyed by dimension key plus aspect node; a null aspect node is a valid tuple element and
        /// stands for the unfiltered list.
        /// </summary>
        private Dictionary<(ClosedDimensionKey, AspectNode), ClosedDimension> dimsDict = new Dictionary<(ClosedDimensionKey, AspectNode), ClosedDimension>();
        private Dictionary<string, List<AspectNode>> openAspectsDict = new Dictionary<string, List<AspectNode>>();

        public List<AspectNode> GetOpenAspects(string tableUri, XbrlTaxonomyNet.Table.SModel sModel)
        {
            List<AspectNode> result = null;
            // On a hit for tableUri the stored list is returned; on a miss the list is built below
            // and returned.
            if (!openAspectsDict.TryGetValue(tableUri, out result))
            {
                // Union drops nodes repeated across or within axes, and the Where removes the
                // concept, entity identifier, unit and period aspects. Order is X, then Y, then Z,
                // each in first-seen order.
                result =  GetOpenAspectNodeChildren(sModel.GetListOpenAspectNodes(
                            XbrlTaxonomyNet.Table.Axis.XAxis)).Union(
                                    GetOpenAspectNodeChildren(sModel.GetListOpenAspectNodes(
                                            XbrlTaxonomyNet.Table.Axis.YAxis))).Union(
                                                    GetOpenAspectNodeChildren(sModel.GetListOpenAspectNodes(
                                                            XbrlTaxonomyNet.Table.Axis.ZAxis))).Where(
                                                                    p => p.AspectName != "concept" &&
                                                                         p.AspectName != "entityIdentifier" &&
                                                                         p.AspectName != "unit" &&
                                                                         p.AspectName != "period").ToList();
            }
            return result;
        }

        /// <summary>
        /// Collects all AspectNode descendants of startAn depth-first and skips children of other
        /// types; a leaf gives an empty list.
        /// </summary>
        private List<AspectNode> GetOpenAspectNodeChildrenInt(AspectNode startAn)
        {
            List<AspectNode> result = startAn.Children.Where(p => p is AspectNode).Select(p => p as AspectNode).ToList();
            if (result.Any())
            {
                // The foreach enumerates the list taken before the loop. Reassigning result to a
                // new Union list does not touch that enumeration, so no collection-modified error
                // occurs.
                foreach (AspectNode an in result)
                {
                    List<AspectNode>  itemChildren = GetOpenAspectNodeChildrenInt(an);
                    result = result.Union(itemChildren).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first key seen for each aspect name is used, along with its mapped list.
        /// Example: keys A1 and A2 both named "x" yield A1, its descendants, lan[A1] and their
        /// descendants, while A2 and lan[A2] are skipped.
        /// </summary>
        private List<AspectNode> GetOpenAspectNodeChildren(Dictionary<AspectNode, List<AspectNode>> lan)
        {
            List<AspectNode> result = new List<AspectNode>();
            Dictionary<string, AspectNode> foundAspecs = new Dictionary<string, AspectNode>();
            foreach (var item in lan)
            {
                if (!foundAspecs.Keys.Contains(item.Key.AspectName))
                {
                    foundAspecs.Add(item.Key.AspectName, item.Key);
                }
            }
            foreach (AspectNode an in foundAspecs.Values)
            {
                result.Add(an);
                // AddRange keeps repeats; the Union in GetOpenAspects removes them.
                result.AddRange(GetOpenAspectNodeChildrenInt(an));
                foreach(AspectNode item in lan[an])
                {
                    result.Add(item);
                    result.AddRange(GetOpenAspectNodeChildrenInt(item));
                }
            }
            return result;
        }

        /// <summary>
        /// The cache key is the dimension, the target role and the aspect node, so each aspect
        /// node's filtered list and the unfiltered list (no aspect node) are cached apart.
        /// </summary>
        public ClosedDimension GetClosedDimension(XmlQualifiedName dimQname, string targetRole, AspectNode aspectNode,
                                                                        InformationProvider informationProvider)
        {
            ClosedDimension result = null;
            ClosedDimensionKey key = new ClosedDimensionKey(dimQname, targetRole);
            if (!dimsDict.TryGetValue((key, aspectNode), out result))
            {
                result = GetClosedDimensionInt(key, aspectNode, informationProvider);
                // Add runs only after TryGetValue missed, so the key is never already present; an
                // empty filtered list is stored too.
                dimsDict.Add((key, aspectNode), result);
            }
            return result;
        }

        private ClosedDimension GetClosedDimensionInt(ClosedDimensionKey key, AspectNode aspectNode, InformationProvider informationProvider)
        {
            IConcept dim = informationProvider.Taxonomy.GetConceptByQname(key.DimQname);
            // First Russian label of the dimension for the target role; null when no label list
            // comes back or the list is empty.
            string dimDn = informationProvider.Taxonomy.GetConceptLabelByHrefForRole(dim.href, key.TargetRole, "ru")?.FirstOrDefault();
            // Link roles named by explicit dimension filter members; GetClosedDimMembers searches
            // these right after the target role.
            HashSet<string> prioritizedRoles = new HashSet<string>();
            if (aspectNode != null)
            {
                foreach (var filter in aspectNode.Filters)
                {
                    ExplicitDimensionFilter edf = filter.Item1 as ExplicitDimensionFilter;
                    if (edf != null)
                    {
                        foreach (var member in edf.Members)
                        {
                            if (!string.IsNullOrEmpty(member.Linkrole))
                            {
                                prioritizedRoles.Add(member.Linkrole);
                            }
                        }
                    }
                }
            }
            // The target role is passed in the parameter named tableUri.
            List<ClosedDimensionMember> closedDimMemberList = GetClosedDimMembers(informationProvider.Taxonomy, key.DimQname,
                                                                                key.TargetRole, prioritizedRoles);
            List<ClosedDimensionMember> closedDimMemberListFiltered = new List<ClosedDimensionMember>();
            foreach (var member in closedDimMemberList)
            {
                if (aspectNode != null)
                {
                    // Aspect used for filters that are not explicit dimension filters, pairing the
                    // member with the requested dimension.
                    AspectExplicitDimension ae = new AspectExplicitDimension(informationProvider, key.DimQname, 
                                            false, member.MemQname, string.Empty, null, member.TargetRole);
                    bool result = true;
                    foreach (var filter in aspectNode.Filters)
                    {
                        AspectExplicitDimension aed = ae;
                        ExplicitDimensionFilter edf = filter.Item1 as ExplicitDimensionFilter;
                        if (edf != null)
                        {
                            // For an explicit dimension filter, the aspect is rebuilt under the
                            // filter's own dimension, so the filter sees the member paired with
                            // the dimension it names.
                            aed = new AspectExplicitDimension(informationProvider, edf.Dimension.Qname, false, 
                                            member.MemQname, string.Empty, null, member.TargetRole);
                        }
                        // CheckAspect runs for every filter even after result turns false, because
                        // it is evaluated before the &&.
                        bool itemResult = filter.Item1.CheckAspect(aed);
                        // Item2 marks a complemented filter whose outcome is inverted, and all
                        // filters must pass. Example: with (F1, false) and (F2, true), a member is
                        // kept only if F1 matches it and F2 does not.
                        result = result && (filter.Item2 ? !itemResult : itemResult);
                    }
                    if (result)
                    {
                        closedDimMemberListFiltered.Add(member);
                    }
                }
                else
                {
                    closedDimMemberListFiltered.Add(member);
                }
                
            }
            return new ClosedDimension(key.DimQname, key.TargetRole, dimDn, dim.Id, closedDimMemberListFiltered);
        }

        /// <summary>
        /// Searches roles in priority order until one resolves the dimension to a domain. Returns
        /// the domain, if its arc is usable, plus its direct domain-member children, sorted by
        /// label.
        /// </summary>
        private List<ClosedDimensionMember> GetClosedDimMembers(ITaxonomyXBRL taxonomy, XmlQualifiedName axisQname,
                                                            string tableUri, ISet<string> prioritizedRoles)
        {
            List<ClosedDimensionMember> mmList = new List<ClosedDimensionMember>();
            IConcept axisConcept = taxonomy.GetConceptByQname(axisQname);
            bool successDiemResolved = false;
            // OrderBy is stable. The role equal to tableUri ranks 0, prioritized roles rank 1 and
            // the rest rank 2, and key order is kept within a rank.
            var orderedRoles = taxonomy.LinksByRole.Keys.OrderBy(p => p == tableUri ? 0 : prioritizedRoles.Contains(p) ? 1 : 2);
            foreach (string role in orderedRoles)
            {
                foreach (Link l in taxonomy.GetTaxonomyLinkByRole(role).Where(p => p.link is definitionLink))
                {
                    IList<Locator> locList = taxonomy.GetLocatorByHref(l, axisConcept.href);
                    if (locList.Any())
                    {
                        foreach (Locator loc in locList)
                        {
                            Link axisLinkForSearch = l;
                            // A hypercube-dimension arc to this locator that carries a targetRole
                            // sends the domain search into that role's definition link.
                            DefinitionArc dArc = l.Children
                                    .Where(p => p is DefinitionArc)
                                    .Select(p => p as DefinitionArc)
                                    .Where(p => p.arcrole == ("http://xbrl.org/int/dim/arcrole/hypercube-dimension") &&
                                                p.to == loc.label &&
                                                !string.IsNullOrEmpty(p.targetRole))
                                    .FirstOrDefault();
                            if (dArc != null)
                            {
                                // Falls back to the current link when the target role has no
                                // definition link.
                                axisLinkForSearch = taxonomy.GetTaxonomyLinkByRole(dArc.targetRole)
                                                            .Where(p => p.link is definitionLink)
                                                            .FirstOrDefault() ?? l;
                            }
                            var domLocList = taxonomy.GetArcByStartLabel(axisLinkForSearch, loc.label).OrderBy(p => p.order);
                            if (domLocList != null && domLocList.Any())
                            {
                                foreach (Arc targetArc in domLocList.Where(p => p.arcrole == 
                                                                    "http://xbrl.org/int/dim/arcrole/dimension-domain"))
                                {
                                    foreach (ILabeledElement lel in
                                    taxonomy.GetElementByLabelInsideLink(axisLinkForSearch, targetArc.to))
                                    {
                                        Locator domainLocator = lel as Locator;
                                        if (domainLocator != null)
                                        {
                                            var dArcDefined = targetArc as DefinitionArc;
                                            // The domain becomes a member only when its
                                            // dimension-domain arc is usable; its children are
                                            // read either way.
                                            if (dArcDefined != null && dArcDefined.usable)
                                            {
                                                foreach (IHrefElement hel in taxonomy.GetElementByHref(domainLocator.href))
                                                {
                                                    Concept mem = hel as Concept;
                                                    if (mem != null)
                                                    {
                                                        string dn = taxonomy.GetConceptLabelByHrefForRole(mem.href,
                                                                            axisLinkForSearch.Role, "ru").FirstOrDefault();
                                                        mmList.Add(new ClosedDimensionMember(mem.Qname,
                                                            axisLinkForSearch.Role, dn?.Trim() ?? "", mem.Id));
                                                    }
                                                }
                                            }
                                            // Only direct domain-member arcs from the domain are
                                            // followed, so deeper levels of the member tree are
                                            // not collected.
                                            var memberArcs = taxonomy.GetArcByStartLabel(axisLinkForSearch, domainLocator.label);
                                            if (memberArcs != null && memberArcs.Any())
                                            {
                                                foreach (Arc a in memberArcs.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member"))
                                                {
                                                    DefinitionArc dm = a as DefinitionArc;
                                                    if (dm != null && dm.usable)
                                                    {
                                                        foreach (IElement el in taxonomy.GetElementByLabel(axisLinkForSearch, a.to))
                                                        {
                                                            Concept mem = el as Concept;
                                                            if (mem != null)
                                                            {
                                                                string dn = taxonomy.GetConceptLabelByHrefForRole(mem.href,
                                                                                    axisLinkForSearch.Role, "ru").FirstOrDefault();
                                                                string converterHref = Utility.GetConverterHref(mem.href);
                                                                mmList.Add(new ClosedDimensionMember(mem.Qname,
                                                                    axisLinkForSearch.Role, dn?.Trim() ?? "", mem.Id));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Set once any domain locator is reached, even if no
                                            // member was added. The breaks below then stop all
                                            // searching, so the first resolving role wins.
                                            successDiemResolved = true;
                                        }
                                    }
                                }
                            }
                            if (successDiemResolved) break;
                        }
                    }
                    if (successDiemResolved) break;
                }
                if (successDiemResolved) break;
            }
            // Sorted by trimmed Russian label; a missing label becomes an empty string and sorts
            // first.
            var res = mmList.OrderBy(it => it.DisplayName).ToList();
            return res.ToList();
        }

        public void Clear()
        {
            // After this, every lookup rebuilds its list from the taxonomy.
            dimsDict.Clear();
            openAspectsDict.Clear();
        }
    }
}
