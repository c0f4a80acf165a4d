/*
 * Static helpers used across the converter for namespace prefixes and qualified names, instance
 * facts and their context dimensions, taxonomy lookups, formula variables, number display and
 * parent-chain searches in UI and table trees. GetFactsOfHypercube combines several of them: it
 * strips the prefix from a fact's metric, finds the concept and its primary items, and tests the
 * context's dimension members against the hypercube. GetClosedDimMembers walks definition links in
 * a role priority order to collect a dimension's domain members. The only shared state is a number
 * format that is created lazily and used by the display formatter.
 */
using Avalonia;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using XbrlConverter.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;

namespace XbrlConverter {
    /// <summary>
    /// Static Utility class
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Returns the prefix already bound to ns. Otherwise it derives a base from the last '/' or
        /// '\' segment of ns, or uses "pfx" when ns has no segment. It then finds a free variant of
        /// that base and binds it in the manager, so later lookups for ns return the same prefix.
        /// </summary>
        public static string FindOrAddPrefix(XmlNamespaceManager namespaceManager, string ns)
        {
            ///Find Prefix
            string Result = namespaceManager.LookupPrefix(ns);

            if (string.IsNullOrEmpty(Result))
            {
                ///Cut name from Namespace for prefix fild
                string[] names = ns.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (names.Length > 0)
                {
                    Result = names[names.Length - 1];
                }
                else
                {
                    Result = "pfx";
                }
                ///try ..
                string prefix = Result;
                int suffix = 0;
                // LookupNamespace is null or empty for an unbound prefix. On a clash the first
                // retry appends 0, so for an ns ending in "/dim" with "dim" taken, the tries are
                // "dim0", then "dim1", and so on.
                while (!(string.IsNullOrEmpty(namespaceManager.LookupNamespace(prefix))))
                {
                    prefix = $"{Result}{suffix}";
                    suffix++;
                }
                Result = prefix;
                namespaceManager.AddNamespace(Result, ns);
            }
            return Result;
        }

        /// <summary>
        /// Any prefix already in the name is stripped, and the prefix bound to the namespace is put
        /// in front, so "old:Revenue" becomes "p:Revenue" when the namespace is bound to "p". The
        /// namespace must already be bound, for example through FindOrAddPrefix.
        /// </summary>
        public static XmlQualifiedName GetQnameWithPrefixForInstance(XmlNamespaceManager namespaceManager, XmlQualifiedName ns)
        {
            var qnameWithoutPrefix = GetQnameWoPrefixFromMetric(ns);
            return new XmlQualifiedName(namespaceManager.LookupPrefix(qnameWithoutPrefix.Namespace) + ":" + qnameWithoutPrefix.Name, qnameWithoutPrefix.Namespace);
        }

        /// <summary>
        /// Turns a context's dimension members into taxonomy member objects: explicit members
        /// become a dimension and member qualified-name pair, and typed members keep their raw
        /// value. Explicit members come before typed ones, and a context with no members gives an
        /// empty list.
        /// </summary>
        public static List<DimensionMember> GetMembersFromContext(XbrlConverter.Instance.Context c)
        {
            var members = new List<DimensionMember>();
            // Scenario members take precedence: once the scenario has any explicit or typed
            // member, segment members are ignored even when present.
            if (c.Scenario != null && (c.Scenario.ExplicitMembers.Count > 0 || c.Scenario.TypedMembers.Count > 0))
            {
                foreach (var el in c.Scenario.ExplicitMembers)
                {
                    var dim = new DimensionExplicitMember(new XmlQualifiedName(el.Dimension.LocalName(), el.Dimension.Namespace), new XmlQualifiedName(el.Value.LocalName(), el.Value.Namespace));
                    members.Add(dim);
                }
                ;
                foreach (var el in c.Scenario.TypedMembers)
                {
                    var dim = new DimensionTypedMember(new XmlQualifiedName(el.Dimension.LocalName(), el.Dimension.Namespace), el.Value);
                    members.Add(dim);
                }
                ;
                // the scenario ist complete and we need to not make more tests
            }
            else if (c.Entity != null && c.Entity.Segment != null && (c.Entity.Segment.ExplicitMembers.Count > 0 || c.Entity.Segment.TypedMembers.Count > 0))
            {
                foreach (var el in c.Entity.Segment.ExplicitMembers)
                {
                    var dim = new DimensionExplicitMember(new XmlQualifiedName(el.Dimension.LocalName(), el.Dimension.Namespace), new XmlQualifiedName(el.Value.LocalName(), el.Value.Namespace));
                    members.Add(dim);
                }
                ;
                foreach (var el in c.Entity.Segment.TypedMembers)
                {
                    var dim = new DimensionTypedMember(new XmlQualifiedName(el.Dimension.LocalName(), el.Dimension.Namespace), el.Value);
                    members.Add(dim);
                }
                ;
            }
            ;
            return members;
        }

        /// <summary>
        /// Removes a prefix stored inside the local name while keeping the namespace, so
        /// "ifrs:Revenue" becomes "Revenue"; a name without a colon is returned as is.
        /// </summary>
        public static XmlQualifiedName GetQnameWoPrefixFromMetric(XmlQualifiedName metric)
        {
            var metricSplit = metric.Name.Split(':');
            var metricName = metric.Name;
            if (metricSplit.Count() > 1)
            {
                metricName = metricSplit[1];
            };
            return new XmlQualifiedName(metricName, metric.Namespace);
        }

        /// <summary>
        /// Extension on the taxonomy that returns, in instance order, each fact that meets three
        /// conditions: its value is not empty, its concept has primary items linked to this
        /// hypercube, and its context members pass the hypercube's CheckHC test.
        /// </summary>
        public static List<Instance.Fact> GetFactsOfHypercube(this ITaxonomyXBRL taxonomy, XbrlConverter.Instance.Instance instance, HypercubeBase hypercube)
        {
            var returnList = new List<Instance.Fact>();
            foreach (var fact in instance.Facts)
            {
                if (!string.IsNullOrEmpty(fact.Value))
                {
                    XmlQualifiedName factMetricWithoutPrefix = GetQnameWoPrefixFromMetric(fact.Metric);
                    var factTaxItem = taxonomy.GetConceptByQname(factMetricWithoutPrefix);
                    // get primary-Items of the metric
                    var factPrimaryItems = taxonomy.Dimensions.PrimaryItems.FindPI(factTaxItem);
                    // A null FindPI result skips the fact, as do primary items none of which lists
                    // this hypercube in EffectiveHypercubes.
                    if (factPrimaryItems != null && factPrimaryItems.Any(it => it.EffectiveHypercubes.Contains(hypercube)))
                    {
                        // match dimensions
                        if (hypercube.CheckHC(GetMembersFromContext(fact.Context)))
                        {
                            returnList.Add(fact);
                        }
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Keeps the file name of the part before '#' and the text after the first '#', so
        /// "dir/sub/b.xsd#elem" becomes "b.xsd#elem"; a href without '#' makes hrefSplit[1] throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static string GetConverterHref(string fullHref)
        {
            var hrefSplit = fullHref.Split('#');
            return System.IO.Path.GetFileName(hrefSplit[0]) + "#" + hrefSplit[1];
        }

        /// <summary>
        /// Find all valid variable from Formula-Expression
        /// </summary>
        public static List<string> GetVaribles(string expression)
        {
            // The lookbehind matches text after '$' without capturing the '$'. A match is any
            // number of word segments each ending in one colon, then a word, then words joined by
            // '-' or '.'. For "$a:b-c + $d.e + $a:b-c" the result is ["a:b-c", "d.e"], with
            // duplicates dropped in first-seen order.
            var regex = new Regex(@"(?<=\$)((\w+\:{1})*\w+((\-|\.){1}\w+)*)");
            var myMatch = regex.Matches(expression);
            return myMatch.OfType<Match>().Select(m => m.Value).Distinct().ToList();
        }

        #region helper

        /// <summary>
        /// help to get access to attribute value
        /// </summary>
        /// <param name="localName"></param>
        /// <param name="xElement"></param>
        /// <returns>attribute value as string</returns>
        internal static String GetAttributeValue(this XElement xElement, String localName)
        {
            // Matches on the local name only, ignoring the namespace; when several attributes
            // match, the last one wins, and when none match the result is an empty string.
            var result = "";
            foreach (XAttribute xA in xElement.Attributes())
            {
                if (xA.Name.LocalName.Equals(localName))
                {
                    result = xA.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from the element's parent, so the element itself is never returned; the result is
        /// null when no ancestor is a T.
        /// </summary>
        public static T? ParentOfType<T>(this StyledElement element) where T : StyledElement
        {
            var currentParent = element.Parent;
            while (currentParent != null)
            {
                if (currentParent is T tParent)
                {
                    return tParent;
                }
                currentParent = currentParent.Parent;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Built on the first read of NumberFormatInfoDecSep and reused by every later call to
        /// FormatAsNumberWithGroupSeparators.
        /// </summary>
        static NumberFormatInfo? numberFormatInfoDecSep = null;

        public static NumberFormatInfo NumberFormatInfoDecSep
        {
            get
            {
                if (numberFormatInfoDecSep == null)
                {
                    // A newly constructed CultureInfo has a writable NumberFormat, so its group
                    // separator can be replaced with a no-break space.
                    numberFormatInfoDecSep = new CultureInfo("").NumberFormat;
                    // set the group-seperator (NBSP)
                    numberFormatInfoDecSep.NumberGroupSeparator = "\u00A0";
                }
                return numberFormatInfoDecSep;
            }
        }

        /// <summary>
        /// Set a user friendly number formatted string for the GUI
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string FormatAsNumberWithGroupSeparators(string? value)
        {
            // replace the dot with the (user-setting) decimalpoint
            var parts = value?.Replace(",", ".")?.Replace(" ", "").Replace("\u00A0", "").Split('.');
            // Commas are treated as decimal points, and spaces and no-break spaces are removed
            // before splitting on '.', so "1 234,5" gives ["1234", "5"]. The integer part is
            // regrouped and the fraction appended unchanged, giving "1 234.5" with a no-break
            // space.
            string? resultVal = "";
            if (parts == null)
            {
                return value;
            }
            // Input that uses a comma for thousands alongside a dot, such as "1,234.5", splits
            // into three parts and is returned unchanged.
            if (parts.Length > 2)
            {
                // more then one decimalpoint - return the original
                return value;
            }
            if (parts.Length > 0)
            {
                // number-part
                if (decimal.TryParse(parts[0] ?? "", NumberStyles.Number, CultureInfo.InvariantCulture, out var numberValue))
                {
                    resultVal = numberValue.ToString("#,0", NumberFormatInfoDecSep);
                    // "-0" parses to zero and formats as "0", so the minus is put back: "-0,5"
                    // becomes "-0.5".
                    if (parts[0] == "-0")
                    {
                        resultVal = "-" + resultVal;
                    }
                }
                else
                {
                    // Text that does not parse, such as "abc" or an empty string, is kept as
                    // written, and any fraction part is still appended.
                    resultVal = parts[0];
                }
                if (parts.Length > 1)
                {
                    resultVal += ("." + parts[1]);
                }
                return resultVal;
            }
            return value;
        }

        /// <summary>
        /// get the parent instance (T) of the element instance.
        /// </summary>
        /// <typeparam name="T">class to find in the parent chain</typeparam>
        /// <param name="element">lowest instance to check the parent instance</param>
        /// <returns>The first (closest) parent instance of the class else NULL</returns>
        public static T? GetParentOfType<T>(this IParentChild element)
        {
            // The same upward search as ParentOfType, but over IParentChild and without a class
            // constraint, so a miss returns default(T), which for a value type is its default
            // value rather than null.
            T? foundType = default(T);
            var currentParent = element.Parent;
            while (currentParent != null)
            {
                if (currentParent is T tParent)
                {
                    foundType = tParent;
                    break;
                }
                currentParent = currentParent.Parent;
            }
            return foundType;
        }

        /// <summary>
        /// is used from the filter to find the table axis for the filter
        /// </summary>
        /// <param name="parentNode">node instance where to start the search</param>
        /// <param name="aspectName">the aspect-name to find</param>
        /// <returns>found AspectNode or NULL</returns>
        public static AspectNode? GetAspectNode4Filter(IParentChild parentNode, string aspectName)
        {
            // A Breakdown returns its own ChildOpenAspectNode without checking aspectName, and so
            // does a Node whose own ChildOpenAspectNode is set. Otherwise the code climbs to the
            // nearest Breakdown or Node ancestor that has one and searches from there by aspect
            // name. Any other parent type, or no match, gives null.
            AspectNode? retFilterAxis = null;
            if (parentNode is Breakdown cp)
            {
                retFilterAxis = cp.ChildOpenAspectNode;
            }
            else if (parentNode is Node cn)
            {
                retFilterAxis = cn.ChildOpenAspectNode;
                if (retFilterAxis == null)
                {
                    // if no open-Node found in the node try to get Filter-OpenNode-Instance from the parent node
                    var p = parentNode;
                    // This is null here, so the loop's first pass re-examines the node itself, and
                    // the first real check is on its parent.
                    var aspectNode = cn.ChildOpenAspectNode;
                    while (aspectNode == null && p != null)
                    {
                        if (p is Breakdown condPar)
                        {
                            aspectNode = condPar.ChildOpenAspectNode;
                        }
                        else if (p is Node nodePar)
                        {
                            aspectNode = nodePar.ChildOpenAspectNode;
                        }
                        p = p.Parent;
                    }
                    if (aspectNode != null)
                    {
                        var tmpOpenAspectNode = aspectNode;
                        // Only each node's first child is followed, and the walk stops when that
                        // child is not an AspectNode. With a chain A → B, asking for "B" returns
                        // the second node, and asking for "C" returns null.
                        while (tmpOpenAspectNode != null && tmpOpenAspectNode.AspectName != aspectName)
                        {
                            tmpOpenAspectNode = tmpOpenAspectNode.Children.FirstOrDefault() as AspectNode;
                        }
                        if (tmpOpenAspectNode != null && tmpOpenAspectNode.AspectName == aspectName)
                        {
                            retFilterAxis = tmpOpenAspectNode;
                        }
                    }
                }
            }
            return retFilterAxis;
        }

        /// <summary>
        /// get all closed members from taxonomy by defined (preferred)roleUri and dimension qname..
        /// </summary>
        /// <param name="taxonomy"></param>
        /// <param name="roleUri"></param>
        /// <param name="dimQname"></param>
        /// <param name="prioritizedRoles">the roles that should be prioritized</param>
        public static IDictionary<XmlQualifiedName, string> GetClosedDimMembers(ITaxonomyXBRL taxonomy, string roleUri, XmlQualifiedName dimQname, HashSet<string> prioritizedRoles)
        {
            // Collects a dimension's closed members, mapping each member qname to the role of the
            // link where it was found. The domain and its direct domain-member children are taken
            // from the first role and link that contain a domain for the dimension.
            Dictionary<XmlQualifiedName, string> members = new();
            // The dimension concept must resolve, because its href is read below without a null
            // check.
            var dim = taxonomy.GetConceptByQname(dimQname);
            bool membersFound = false;
            // Roles are ordered with roleUri first, then prioritizedRoles, then the rest, and the
            // stable OrderBy keeps key order within each group. With roleUri "R1", prioritized
            // {"R3"} and keys [R2, R3, R1], the order is R1, R3, R2.
            foreach (var pr in taxonomy.LinksByRole.Keys.OrderBy(p => p == roleUri ? 0 : (prioritizedRoles.Contains(p) ? 1 : 2)))
            {
                foreach (var link in taxonomy.GetTaxonomyLinkByRole(pr).Where(p => p.link is definitionLink))
                {
                    var locators = taxonomy.GetLocatorByHref(link, dim.href);
                    if (locators.Any())
                    {
                        foreach (var loc in locators)
                        {
                            var includedLink = link;
                            // check if dimension is within a cartesian-Product and the members are defined in an included role
                            var downLink = link.Children.Where(p => p is DefinitionArc).Select(p => p as DefinitionArc).Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/hypercube-dimension" && p.to == loc.label && !string.IsNullOrEmpty(p.targetRole)).FirstOrDefault();
                            if (downLink != null)
                            {
                                // if a included role exist switch the standardRole to the included role
                                includedLink = taxonomy.GetTaxonomyLinkByRole(downLink.targetRole).Where(p => p.link is definitionLink).FirstOrDefault() ?? link;
                            }
                            // there is only a left arc
                            var arcs = taxonomy.GetArcByStartLabel(includedLink, loc.label).OrderBy(p => p.order);
                            if (arcs != null && arcs.Any())
                            {
                                foreach (var arc in arcs.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain"))
                                {
                                    foreach (var el in taxonomy.GetElementByLabelInsideLink(includedLink, arc.@to))
                                    {
                                        if (el is Locator locDom)
                                        {
                                            // The domain concept is added only when its arc is
                                            // usable, but the domain's domain-member children are
                                            // examined either way.
                                            if (arc is DefinitionArc arcDom && arcDom.usable)
                                            {
                                                foreach (var hr in taxonomy.GetElementByHref(locDom.href))
                                                {
                                                    if (hr is Concept conDom)
                                                    {
                                                        members.Add(conDom.Qname, includedLink.Role);
                                                    }
                                                }
                                            }
                                            var toSubElements = taxonomy.GetArcByStartLabel(includedLink, locDom.label);
                                            if (toSubElements != null && toSubElements.Any())
                                            {
                                                // Only direct domain-member children of the domain
                                                // are collected; arcs below those members are not
                                                // followed.
                                                foreach (var llArc in toSubElements.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member"))
                                                {
                                                    if (llArc is DefinitionArc llArcMem && llArcMem.usable)
                                                    {
                                                        foreach (var llItem in taxonomy.GetElementByLabel(includedLink, llArc.to))
                                                        {
                                                            if (llItem is Concept llCon)
                                                            {
                                                                // Dictionary.Add throws ArgumentException when a
                                                                // qname is already present, for example a member
                                                                // reached through two dimension-domain arcs.
                                                                members.Add(llCon.Qname, includedLink.Role);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // This is set once a domain locator is reached, even
                                            // if no usable member was added, so an unusable domain
                                            // still ends the search with an empty dictionary.
                                            membersFound = true;
                                        }
                                    }
                                }
                            }
                            // break because the first (role-matching) dim-nested is used as domain
                            if (membersFound)
                            {
                                // This break and the two below each leave one loop level, so the
                                // first locator that reaches a domain ends the whole search.
                                break;
                            }
                        }
                    }
                    // break if the roleUri of the dimension has the dimension-members
                    if (membersFound)
                    {
                        break;
                    }
                }
                // break if the roleUri of the dimension has the dimension-members
                if (membersFound)
                {
                    break;
                }
            }
            return members;
        }
    }
}
