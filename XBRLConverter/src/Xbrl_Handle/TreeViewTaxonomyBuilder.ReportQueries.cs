/*
 * Answers queries against the loaded taxonomy and the instance in Package for the report tree. It
 * renames typed dimension members in table tuples and Z-axis header constraints. It finds the
 * reports (TreeViewItems) whose hypercubes accept a fact or use a given dimension, and collects a
 * report's facts: from hypercube primary elements filtered by dimensions, or from presentation
 * links when the item has no definition. It searches the prebuilt search tree, which may mean
 * waiting for the background task that builds it. It measures a report's depth as tree depth plus
 * hypercube depth, and prunes root items whose role has no non-abstract element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Practices.ServiceLocation;
using TaxonomyReader;
using TaxonomyReaderApp;
using XBRLConverter.Instance;
using XBRLConverter.Model;
using XBRLConverter.Services;

namespace XBRLConverter.Xbrl_Handle
{
    public partial class TreeViewTaxonomyBuilder
    {
        /// <summary>
        /// переименование таблиц при изменении кода измерения
        /// </summary>
        public void RenameTupleTypedMember(HycDimension axis, string memberOld, string memberNew)
        {
            // Any exception from the lookups or loops below is logged and swallowed, so renames
            // already applied to earlier tables stay in place.
            try
            {
                IDataService dataService = ServiceLocator.Current.GetInstance<IDataService>();
                // NmspAndName is split as "prefix:name" and the prefix is resolved to its
                // namespace URI, so dimAspect takes the "uri:name" form that the Z-axis constraint
                // aspects are compared against.
                var nmspPrefixAndName = axis.NmspAndName.Split(new [] { ':' });
                var nmspace = dataService.TaxonomyInfo.Taxonomy.NamsepaceManager.LookupNamespace(nmspPrefixAndName[0]);
                var axisName = nmspPrefixAndName[1];
                var dimAspect = nmspace + ":" + axisName;

                // The old member is built once and every tuple member is matched against it with
                // Equals.
                var chgMember = TupleMember.GetTupleMemberDimension(dataService, dimAspect, memberOld, null, false);

                var tableTuples = Package.TableTuples.Values;
                foreach (var tblTups in tableTuples)
                {
                    // ToArray takes a snapshot of each table collection before its tuples are
                    // changed.
                    foreach (var tbl in tblTups.ToArray())
                    {
                        // Member2 and Member1 are checked separately, so a tuple can get both of
                        // its members renamed. Only typed members receive the new value; matching
                        // members of other kinds are left as they are.
                        var tupleMembers1 = tbl.Tuples.Where(ts => ts.Member2.Equals(chgMember)).Select(ts => ts.Member2);
                        foreach (var tm in tupleMembers1)
                            if (tm is TupleMemberTyped typedTm)
                                typedTm.MemberValue = memberNew;

                        var tupleMembers2 = tbl.Tuples.Where(ts => ts.Member1.Equals(chgMember)).Select(ts => ts.Member1);
                        foreach (var tm in tupleMembers2)
                            if (tm is TupleMemberTyped typedTm)
                                typedTm.MemberValue = memberNew;

                        // Если это кросс-таблица (кросс-кросс)
                        if (tbl.AxisZ != null)
                        {
                            // In Z-axis header cells the typed value is the text of the first
                            // child node of the first XML element in each constraint on this
                            // aspect. It is replaced only when that text equals memberOld exactly.
                            foreach (var axisZ in tbl.AxisZ.AxisZHeaders)
                            {
                                var constraints = axisZ.Headercell.constraint.Where(p => p.aspect == dimAspect);
                                
                                if (constraints.Any())
                                {
                                    foreach (var constraint in constraints)
                                    {
                                        if (constraint.value?.Any[0]?.ChildNodes[0] != null)
                                        {
                                            if (constraint.value.Any[0].ChildNodes[0].Value == memberOld)
                                                constraint.value.Any[0].ChildNodes[0].Value = memberNew;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                XBRLConverter.Log.Logger.Log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Возвращает дерево отчетов, копию из TreeViewItems, в которых должен присутствовать факт, заданный конекстом и неймом.
        /// </summary>
        public List<TreeViewItem> GetTreeItemsByFactWithContext(Fact fact)
        {
            // Each taxonomy with definitions adds its matches. Duplicates are not removed, so one
            // tree item can appear several times when several hypercubes or definitions accept the
            // fact.
            List<TreeViewItem> items = new List<TreeViewItem>();
            // выбрать только тот отчет, у которого задан такой факт: с таким же временным и сущносным контекстами
            foreach (var taxonomy in TaxonomyAndAllImportsWithDefinitionsOnly)
                items.AddRange(GetTreeViewItemsOfFactsByDefinitions(taxonomy, fact));

            // Items are ordered by Name using string.CompareTo, which is culture-sensitive.
            items.Sort((x, y) => x.Name.CompareTo(y.Name));
            return items;
        }

        private List<TreeViewItem> GetTreeViewItemsOfFactsByDefinitions(XsdBO taxonomy, Fact fact)
        {
            List<TreeViewItem> tempListTreeItems = new List<TreeViewItem>();

            // A taxonomy with a null or empty DefLink contributes nothing.
            if (taxonomy.DefLink != null && taxonomy.DefLink.Count > 0)
            {
                foreach (var ls in taxonomy.DefLink)
                {
                    foreach (var def in ls.DefintionLinks)
                    {
                        var hyperCubes = GetHyperCubesAll(def);
                        // Definitions without any hypercube cannot match a dimensional fact and
                        // are skipped.
                        if (hyperCubes == null || hyperCubes.Count == 0) continue;

                        foreach (var hyperCube in hyperCubes)
                            if (CheckIfFactIsAcceptableForHyperCube(fact, hyperCube))
                            {
                                // The item is added once for each accepting hypercube. Definitions
                                // that have no tree item are ignored.
                                var item = GetTreeViewItemByDefinition(def);
                                if (item != null)
                                    tempListTreeItems.Add(item);
                            }
                    }
                }
            }
            return tempListTreeItems;
        }
        
        /// <summary>
        /// An item bound to this exact definition object is preferred. Otherwise the first item
        /// whose presentation link has the same extended link role is used. Null is returned when
        /// neither exists.
        /// </summary>
        private TreeViewItem GetTreeViewItemByDefinition(DefinitionLinkBO def)
        {
            var item = TreeViewItems.FirstOrDefault(t => t.MyDefinition == def);
            if (item == null)
                item = TreeViewItems.FirstOrDefault(t => t.MyPresentationLinkBO?.ExtendedLinkRole == def.ExtendedLinkRole);
            return item;
        }

        /// <summary>
        /// Gathers GetDefinitionsWithRemovedAxisAndMember results across every taxonomy that has
        /// definitions.
        /// </summary>
        public List<TaxonomyReader.DefinitionLinkBO> GetDefinitionsWithRemovedAxisMember(string dimHref)
        {
            var definitions = new List<TaxonomyReader.DefinitionLinkBO>();

            foreach (var taxonomy in TaxonomyAndAllImportsWithDefinitionsOnly)
                definitions.AddRange(GetDefinitionsWithRemovedAxisAndMember(dimHref, taxonomy));

            return definitions;
        }
        
        public List<TaxonomyReader.DefinitionLinkBO> GetDefinitionsWithRemovedAxisAndMember(string dimHref, TaxonomyReader.XsdBO taxonomy)
        {
            var defs = new List<TaxonomyReader.DefinitionLinkBO>();
            foreach (TaxonomyReader.DefinitonLinkbaseBO ls in taxonomy.DefLink)
            {
                foreach (TaxonomyReader.DefinitionLinkBO df in ls.DefintionLinks)
                {
                    var hyperCubes = GetHyperCubesAll(df);
                    if (hyperCubes == null || hyperCubes.Count == 0) continue;

                    // A definition is added once for each of its hypercubes that has a dimension
                    // with this Href, so it can appear more than once.
                    foreach (var hyperCube in hyperCubes)
                        if (hyperCube.Dimensions.FirstOrDefault(d => d.Href == dimHref) != null)
                            defs.Add(df);
                }
            }
            return defs;
        }

        /// <summary>
        ///  Получение всех Фактов, которые привязаны к определенному TreeViewItem (Определению)
        /// </summary>
        public List<Fact> GetFactsOfReport(TreeViewItem item)
        {
            var rolesAndHyperCubeWithFacts = new List<Fact>();

            // The definition takes priority; the presentation link is used only when MyDefinition
            // is null. With neither set, the result is an empty list.
            DefinitionLinkBO def = item.MyDefinition;
            PresentationLinkBO pr = item.MyPresentationLinkBO;
            if (def != null)
            {
                var cubes = GetHyperCubesAll(def);
                foreach (var cube in cubes)
                {
                    var hycElements = new List<HycElement>();
                    // Flattens the primary element tree in pre-order, root included.
                    GetAllElementsOfDefinition(hycElements, cube.HycPrimElement);

                    // Facts are first matched by metric name only; the dimensional check on the
                    // next lines narrows them to this cube.
                    var factsOfCube = GetFactsOfElements(hycElements);

                    foreach (var rtFact in factsOfCube)
                    {
                        // A fact is kept only when CheckDimensions accepts its context for this
                        // cube's dimensions. A fact can be added once per cube that accepts it.
                        if (CheckDimensions(cube.Dimensions, rtFact.Context))
                            rolesAndHyperCubeWithFacts.Add(rtFact);
                    }
                }
            }
            else if (pr != null)
            {
                var prElements = new List<PresentationBO>();
                // Labels are not requested; only presentations with a resolved, non-abstract
                // element are collected.
                GetElementsOfPresentationLink(pr.Presentations, prElements, false);

                rolesAndHyperCubeWithFacts = GetFactsOfNonAbstractPresentations(prElements);
            }

            return rolesAndHyperCubeWithFacts;
        }

        /// <summary>
        /// A presentation-only report has no hypercube, so only facts with no dimensional members
        /// qualify. A null scenario or segment counts the same as one whose explicit and typed
        /// member lists are null or empty.
        /// </summary>
        private List<Fact> GetFactsOfNonAbstractPresentations(List<PresentationBO> presentations)
        {
            List<Fact> facts = new List<Fact>();
            foreach (var prElement in presentations)
            {
                // The element is resolved again before its qualified name is computed for matching
                // against Metric.Name.
                SetElementToPresentation(prElement, false);
                var nmspAndName = GetNmspAndNameForTaxObj(prElement);
                facts.AddRange(Package.XBRLInstance.Facts.Where(f => f.Metric.Name == nmspAndName
                                                                     && (f.Context.Scenario == null 
                                                                         || ((f.Context.Scenario.ExplicitMembers == null || f.Context.Scenario.ExplicitMembers.Count == 0)
                                                                         && (f.Context.Scenario.TypedMembers == null || f.Context.Scenario.TypedMembers.Count == 0)))
                                                                     && (f.Context.Entity.Segment == null 
                                                                         || ((f.Context.Entity.Segment.ExplicitMembers == null || f.Context.Entity.Segment.ExplicitMembers.Count == 0) 
                                                                         && (f.Context.Entity.Segment.TypedMembers == null || f.Context.Entity.Segment.TypedMembers.Count == 0)))));
            }
            return facts;
        }

        /// <summary>
        /// Depth-first pre-order walk. Children are visited even when their parent is abstract or
        /// has no element, so non-abstract descendants of abstract headings are still collected.
        /// </summary>
        private void GetElementsOfPresentationLink(List<PresentationBO> presentations, List<PresentationBO> elements, bool labelsNeeded)
        {
            foreach (var prElement in presentations)
            {
                SetElementToPresentation(prElement, labelsNeeded);

                if (prElement.Element != null && !prElement.Element.IsAbstract)
                    elements.Add(prElement);

                if (prElement.Children != null)
                    GetElementsOfPresentationLink(prElement.Children, elements, labelsNeeded);
            }
        }


        /// <summary>
        /// For each fact, the element is looked up by the metric's namespace and local name.
        /// Decimals is set to value only when isDecimal is true and the element type is in
        /// TYPES_WITH_FORMAT_AND_CURRENCY but is not xl.
        /// </summary>
        public void SetDecimalOrPrecisionToFacts(List<Fact> facts, bool isDecimal, string value)
        {
            foreach (var fact in facts)
            {
                var el = GetElement(fact.Metric.Namespace, fact.Metric.LocalName(), out var tax);
                // An element with no type yet gets one attempt at type resolution before the check
                // below.
                if (el.Type == XsdType.None)
                    TryToFindNumericOrNonNumericType(el);

                if (FactValue.TYPES_WITH_FORMAT_AND_CURRENCY.Contains(el.Type) && el.Type != XsdType.xl)
                {
                    if (isDecimal)
                    {
                        fact.Decimals = value;
                    }
                }

            }
        }

        private List<Fact> GetFactsOfElements(List<HycElement> hycElements)
        {
            List<Fact> members = new List<Fact>();
            foreach (var el in hycElements)
            {
                // The element must be resolved first, because GetNmspAndNameForTaxObj builds the
                // name used for matching.
                SetElementToTaxonomyObject(el);
                
                var nmspAndName = GetNmspAndNameForTaxObj(el);
                
                // No context filter is applied here; GetFactsOfReport filters by dimensions
                // afterwards.
                members.AddRange(Package.XBRLInstance.Facts.Where(f => f.Metric.Name == nmspAndName));

            }
            return members;
        }

        /// <summary>
        /// Adds the element before its children, giving pre-order with the starting element first.
        /// </summary>
        private static void GetAllElementsOfDefinition(List<HycElement> hycElements, HycElement hycElement)
        {
            hycElements.Add(hycElement);
            if (hycElement.Children != null)
            {

                foreach (var hycElementCh in hycElement.Children)
                    GetAllElementsOfDefinition(hycElements, hycElementCh);
            }
        }
        /// <summary>
        /// Unlike GetElementsOfPresentationLink, this collects every node, abstract ones included.
        /// A null or empty list returns at once.
        /// </summary>
        private static void GetAllElementsOfPresentation(List<PresentationBO> presentations, List<PresentationBO> prElements)
        {
            if (presentations == null || presentations.Count == 0) return;
            foreach (var prBO in presentations)
            {
                prElements.Add(prBO);
                GetAllElementsOfPresentation(prBO.Children, prElements);
            }
        }

        public List<TreeViewItem> GetReportsSuitableForSearch(string textFindInTree, ref string error, CancellationToken token)
        {
            // When the search tree is not built and its builder task is still running, the method
            // polls once a second until the task completes; cancellation returns null. If there is
            // no task, or it finished without building the tree, error is set and null is
            // returned.
            if (!IsSearchTreeBuilt)
            {
                if (SearchTreeBuilderTask != null && !SearchTreeBuilderTask.IsCompleted)
                {
                    while (!SearchTreeBuilderTask.IsCompleted)
                    {
                        if (token.IsCancellationRequested) return null;
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    error = "Не удалось построить дерево поиска. Подробности в лог файле.";
                    return null;
                }
            }

            List<TreeViewItem> tempListTreeItems = new List<TreeViewItem>();

            // string.Contains is ordinal and case-sensitive, so upper-casing the query makes the
            // search case-insensitive only when the Elements strings are stored upper-case as
            // well.
            string txtForSearch = textFindInTree.ToUpper();

            foreach (var report in TreeForSearch)
            {
                // Cancellation discards partial results and returns null.
                if (token.IsCancellationRequested) return null;
                if (report.Elements.Any(e => e.Contains(txtForSearch)))
                    tempListTreeItems.Add(report.Report);
            }

            return tempListTreeItems;
        }
        
        /// <summary>
        /// The result is the tree depth below the item, with the item itself at level 1, plus the
        /// hypercube depth. Example: an item with one child level gives 2; a hypercube with one
        /// dimension whose domain has one child level (2) and a primary element with one child
        /// level (2) adds 4, for a total of 6.
        /// </summary>
        internal int GetMaxLengthOfBranch(TreeViewItem item, CancellationToken token)
        {
            int maxLength = 0;
            int currentLengthOfHyperCube = 0;
            if (item.MyDefinition != null)
            {
                // Only the single hypercube from GetHyperCubeAll is measured, and only when it has
                // dimensions.
                var hyperCube = GetHyperCubeAll(item.MyDefinition);
                if (hyperCube?.Dimensions?.Count > 0)
                {
                    currentLengthOfHyperCube = GetMaxLengthOfBranchForHyperCube(item.MyTaxonomy, hyperCube);
                }
            }

            // This walk can load unfilled child nodes as a side effect.
            GetTheLongestPathToFact(item, 1, token, ref maxLength);
            maxLength += currentLengthOfHyperCube;

            return maxLength;
        }

        /// <summary>
        /// Dimensions are summed rather than maximised: each contributes the depth of its deepest
        /// domain. Example: dimensions of depth 2 and 3 give 5. The primary element tree adds 0
        /// when absent, 1 when alone, and its deepest child level otherwise.
        /// </summary>
        internal int GetMaxLengthOfBranchForHyperCube(XsdBO taxonomy, HyperCubeBO hyperCube)
        {
            int currentLength = 0;
            if (hyperCube?.Dimensions?.Count > 0)
            {
                int maxLengthOfDimensions = 0;
                HycDimension dim;
                for (int i = 0; i < hyperCube.Dimensions.Count; i++)
                {
                    dim = hyperCube.Dimensions[i];
                    int maximumLengthOfDimension = 0;
                    HycDomain domain;

                    List<HycDomain> domains = null;
                    if (dim.Domains?.Count > 0)
                    {
                        domains = dim.Domains;
                    }
                    else // если домены не загружены, в частности, при загрузке таблиц
                    {
                        // When Domains are not loaded, the hypercube's dimension references are
                        // filled first so that GetDomainsOfDimension has data to return.
                        FillHyperCubeRefsOfDimensions(taxonomy, hyperCube);
                        domains = GetDomainsOfDimension(dim);
                    }

                    for (int d = 0; d < domains.Count; d++)
                    {
                        domain = domains[d];
                        // Each domain root starts at level 1, so maximumLengthOfDimension ends as
                        // the deepest level over all of the dimension's domains.
                        GetTheLongestPathForDimension(domain, 1, ref maximumLengthOfDimension);
                    }

                    maxLengthOfDimensions += maximumLengthOfDimension;
                    maximumLengthOfDimension = 0;
                }

                int maxLengthOfElementsHyp = 0;
                if (hyperCube.HycPrimElement != null)
                {
                    maxLengthOfElementsHyp = 1;
                    if (hyperCube.HycPrimElement.Children?.Count > 0)
                    {
                        var currentLengthOfElements = maxLengthOfElementsHyp;
                        HycElement elem;

                        for (int i = 0; i < hyperCube.HycPrimElement.Children.Count; i++)
                        {
                            elem = hyperCube.HycPrimElement.Children[i];
                            // Children of the primary element start at level 2, one below the
                            // primary element itself.
                            GetTheLongestPathForHycElement(elem, 2, ref currentLengthOfElements);
                            if (maxLengthOfElementsHyp < currentLengthOfElements)
                                maxLengthOfElementsHyp = currentLengthOfElements;

                            // The counter is reset before the next child so that each child
                            // subtree is measured from the same base; the running maximum is kept
                            // in maxLengthOfElementsHyp.
                            currentLengthOfElements = 1; // The first level of hyper cube elements always exists 
                        }
                    }
                }

                // Example: dimension depths summing to 5 and a primary element tree of depth 3
                // give 8.
                currentLength = maxLengthOfDimensions + maxLengthOfElementsHyp;
            }
            return currentLength;
        }

        /// <summary>
        /// Raises currentLength to the deepest level reached. A domain with a child that has its
        /// own child yields 3 when started at level 1.
        /// </summary>
        private void GetTheLongestPathForDimension(HycDomain domain, int currentLevel, ref int currentLength)
        {
            if (currentLength < currentLevel) currentLength = currentLevel;
            if (domain?.ChildDomains?.Count > 0)
            {
                HycDomain childDomain;
                for (int i = 0; i < domain.ChildDomains.Count; i++)
                {
                    childDomain = domain.ChildDomains[i];
                    GetTheLongestPathForDimension(childDomain, currentLevel + 1, ref currentLength);
                }
            }
        }

        /// <summary>
        /// Same depth walk as for domains, applied to hypercube element children.
        /// </summary>
        private void GetTheLongestPathForHycElement(HycElement element, int currentLevel, ref int currentLength)
        {
            if (currentLength < currentLevel) currentLength = currentLevel;
            if (element?.Children?.Count > 0)
            {
                HycElement childDomain;
                for (int i = 0; i < element.Children.Count; i++)
                {
                    childDomain = element.Children[i];
                    GetTheLongestPathForHycElement(childDomain, currentLevel + 1, ref currentLength);
                }
            }
        }

        /// <summary>
        /// A node counts at its level even when it is null or a filter node, but its children are
        /// not descended into. Unfilled nodes are loaded through ReLoadChildrenNode with this
        /// builder and the token before recursing.
        /// </summary>
        private void GetTheLongestPathToFact(TreeViewItem treeItem, int currentLevel, CancellationToken token, ref int currentLength)
        {
            if (currentLength < currentLevel) currentLength = currentLevel;
            if (treeItem?.IsNodeForFilter == false)
            {
                if (!treeItem.IsNodeFilled)
                    treeItem.ReLoadChildrenNode(this, token);

                if (treeItem.Children?.Count > 0)
                {
                    TreeViewItem child;
                    for (int i = 0; i < treeItem.Children.Count; i++)
                    {
                        child = treeItem.Children[i];
                        GetTheLongestPathToFact(child, currentLevel + 1, token, ref currentLength);
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows Parent links to the topmost item. It returns the item itself when it has no
        /// parent, and null for null input.
        /// </summary>
        public static TreeViewItem GetUpperParent(TreeViewItem item)
        {
            TreeViewItem upItem = item;
            while (upItem?.Parent != null)
            {
                upItem = upItem.Parent;
            }
            return upItem;
        }

        // Удалить все корни, которые не имеют не абстрактых элементов
        public void DeleteRolesWoNotAbstractElements()
        {
            // ToList takes a snapshot, because TreeViewItems is modified inside the loop.
            var roots = TreeViewItems.Where(p => p.IsFirstLevelTreeElement).ToList();
            foreach (var root in roots)
            {
                // The role comes from the presentation link first, then from the definition. Roots
                // with neither keep an empty roleId and are never removed.
                var roleId = string.Empty;
                if (root.MyPresentationLinkBO != null)
                    roleId = root.MyPresentationLinkBO.ExtendedLinkRole;
                else if (root.MyDefinition != null)
                    roleId = root.MyDefinition.ExtendedLinkRole;

                if (!string.IsNullOrEmpty(roleId))
                {
                    // A root is removed when IsNonAbstractElementInRole reports that its role has
                    // no non-abstract element.
                    if (!IsNonAbstractElementInRole(roleId))
                        TreeViewItems.Remove(root);
                }
            }
        }
    }      
}
