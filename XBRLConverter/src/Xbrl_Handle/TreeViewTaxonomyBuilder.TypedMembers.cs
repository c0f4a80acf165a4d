/*
 * Builds the line-item nodes of a taxonomy tree view for a hypercube, and keeps the loaded
 * instance's facts, contexts and table tuples in step with typed dimension members.
 * AddChildLineItems and AddLineItemLeaf call each other to walk the definition tree. Each leaf is
 * checked against the exclusion hypercubes, gets a fact, and is pruned afterwards if it and all
 * its descendants are exclusions. The remaining public methods test, remove or rename facts that
 * carry a given typed member value, remove tuples for such a member, and preselect axis filter
 * members from facts that already hold values. All of them read and mutate the shared
 * Package.XBRLInstance Facts and Contexts collections.
 */
using log4net;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using TaxonomyReader;
using System.Xml.Schema;
using TaxonomyReaderApp;
using XBRLConverter.Instance;
using XBRLConverter.Services;
using System.Web;
namespace XBRLConverter.Xbrl_Handle
{
    public partial class TreeViewTaxonomyBuilder
    {
        /// <summary>
        /// Adds nodes under node for each child of lineItemDef. A child with several presentation
        /// arcs pointing at the same Href gets one node per arc; a child with none gets a single
        /// node labelled from the definition. Recursion through AddLineItemLeaf covers the whole
        /// subtree.
        /// </summary>
        private void AddChildLineItems(XsdBO taxonomy, HycElement lineItemDef, PresentationBO lineItemPr, TreeViewItem node, HyperCubeBO hcAll, bool forTyped, List<HyperCubeBO> exclusions)
        {
            if (lineItemDef.Children != null)
            {
                foreach (HycElement lItem in lineItemDef.Children)
                {
                    // Children whose element cannot be resolved are skipped, and so is their whole
                    // subtree.
                    SetElementToTaxonomyObject(lItem);
                    if (lItem.Element == null)
                        continue;
                    // The list starts empty, so a missing presentation parent falls through to the
                    // definition-only branch below.
                    List<PresentationBO> linePrChildren = new List<PresentationBO>();
                    if (lineItemPr != null && lineItemPr.Children != null)
                        linePrChildren = lineItemPr.Children.Where(p => p.Href == lItem.Href).ToList();
                    if (linePrChildren != null && linePrChildren.Count > 0)
                    {
                        foreach (PresentationBO pr in linePrChildren)
                        {
                            // The computed label is stored on the presentation object, so later
                            // builds reuse it.
                            if (string.IsNullOrEmpty(pr.Label))
                                pr.Label = GetLabel(lItem.Href, pr.PreferredLabelRole, lItem.XSD_OfElement);
                            AddLineItemLeaf(taxonomy, node, lItem, pr, hcAll, lItem.Element, pr.Label, pr.PreferredLabelRole, forTyped, exclusions);
                        }
                    }
                    else
                    {
                        // Without a presentation arc, an empty preferred label role is passed on,
                        // and the fact is created with that same empty role.
                        string lblName;
                        if (string.IsNullOrEmpty(lItem.Label))
                            lblName = GetLabel(lItem.Href, "", lItem.XSD_OfElement);
                        else
                            lblName = lItem.Label;
                        AddLineItemLeaf(taxonomy, node, lItem, null, hcAll, lItem.Element, lblName, "", forTyped, exclusions);
                    }
                }
                // Sorting happens once, after all children are added. Nodes without an arc have
                // Order int.MaxValue, so they sink to the end. LINQ OrderBy is stable, so equal
                // orders keep their insertion order.
                node.Children = new ChildrenCollection(node.Children.OrderBy(p => p.Order));
            }
        }
        /// <summary>
        /// Creates one line-item node, decides whether an exclusion hypercube hides it, creates its
        /// fact, then recurses into its children.
        /// </summary>
        private void AddLineItemLeaf(XsdBO taxonomy, TreeViewItem node, HycElement lineItemDef, PresentationBO lineItemPr, HyperCubeBO hcAll, ElementBO el, string elLabel, string preferredLabelRole, bool forTyped, List<HyperCubeBO> exclusions)
        {
            // This fallback label is used only when elLabel is empty.
            string itemLabel = lineItemPr != null ? lineItemPr.Element_Label : lineItemDef.Id_Label;
            TreeViewItem lineItem = new TreeViewItem(string.IsNullOrEmpty(elLabel) ? itemLabel : elLabel, lineItemDef.Href);
            node.Children.Add(lineItem);
            SetNodeAttributes(el, lineItem);
            // Parent must be set before the exclusion check, because the ancestor path is gathered
            // starting from it.
            lineItem.Parent = node;
            lineItem.IsLineItem = true;
            lineItem.ContextElement = hcAll.ContextElement;
            // int.MaxValue places items that have no presentation arc last in the sort done by
            // AddChildLineItems.
            lineItem.Order = lineItemPr != null ? lineItemPr.Order : int.MaxValue;
            // Only concrete items are tested, so nodes that are already abstract never become
            // exclusions.
            if (!lineItem.IsAbstract)
            {
                try
                {
                    // Only exclusion cubes whose primary item is this very line item matter.
                    List<HyperCubeBO> exclFilt = exclusions.Where(h => h.HycPrimElement.Href == lineItemDef.Href).ToList();
                    if (exclFilt.Count > 0)
                    {
                        List<string> listOfRelationships = new List<string>();
                        // The relationship entries gathered from the parent node are what each
                        // exclusion dimension's domains are matched against.
                        GetListOfAxismembersPath(lineItem.Parent, listOfRelationships);
                        int count = exclFilt.Count;
                        for (int i = 0; i < count; i++)
                        {
                            HyperCubeBO hc = exclFilt[i];
                            if (hc.HyperCubeRef != null)
                            {
                                // A cube excludes the item when every one of its dimensions that
                                // also occurs in hcAll has a domain on the path. Dimensions absent
                                // from hcAll are skipped, so a cube sharing no dimension with
                                // hcAll excludes the item. Example: the cube has dimensions A and
                                // B, hcAll has only A; if a domain of A is on the path, the item
                                // is excluded.
                                bool isExclExtensibleForHC = true;
                                List<HycDimension> dimensions = hc.HyperCubeRef.Dimensions;
                                int dimLenght = dimensions.Count;
                                for (int j = 0; j < dimLenght; j++)
                                {
                                    HycDimension dim = dimensions[j];
                                    HycDimension dimIn = hcAll.Dimensions.FirstOrDefault(d => d.Href == dim.Href);
                                    if (dimIn == null)
                                        continue;
                                    SetElementToTaxonomyObject(dim);
                                    string domPrefix = GetPrefixByFullNmsp(dim.XSD_OfElement.TargetNamespace);
                                    // The element name plus "__" is the prefix handed to the
                                    // domain-path check.
                                    string dimLocalName = dim.Element.Name + "__";
                                    bool flagValue = false;
                                    CheckIfDomainInElementPath(listOfRelationships, dim.Domains, dimLocalName, ref flagValue);

                                    if (!flagValue)
                                    {
                                        isExclExtensibleForHC = false;
                                        break;
                                    }
                                }

                                if (isExclExtensibleForHC)
                                {
                                    // The node also becomes abstract, and the first cube that
                                    // qualifies ends the search.
                                    lineItem.IsAbstract = true;
                                    lineItem.IsExclusion = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch(System.Exception e)
                {                    
                    // A failure is only logged; the node keeps whatever flags were set and
                    // building continues.
                    Log.Logger.Log.Error("AddLineItemLeaf обработка исключений.", e);
                }
                
            }
            // The fact is created before children are added, including for exclusion nodes.
            CreateFactOrTakeFromList(lineItem, preferredLabelRole, forTyped);
            // Recursing with the same definition and presentation nodes attaches nested line items
            // under this node, using the same hcAll and exclusions.
            AddChildLineItems(taxonomy, lineItemDef, lineItemPr, lineItem, hcAll, forTyped, exclusions);
            // This runs after the recursion so the descendants are known. An exclusion node
            // survives only if some descendant at any depth is not an exclusion.
            if (lineItem.IsExclusion && !HasNonExclusiveChildren(lineItem))
                node.Children.Remove(lineItem);
        }
        /// <summary>
        /// Depth-first search that returns true at the first descendant not marked as an exclusion;
        /// a node without children yields false.
        /// </summary>
        private bool HasNonExclusiveChildren(TreeViewItem node)
        {
            if (node.Children == null || node.Children.Count == 0)
                return false;
            foreach (TreeViewItem child in node.Children)
            {
                if (!child.IsExclusion)
                    return true;
                if (HasNonExclusiveChildren(child))
                    return true;
            }
            return false;
        }

        private static void ShowMaxSizeExceededMsg(int numOfNodesToSearch, ref string msg)
        {
            // The fixed message embeds the count and is returned to the caller through the ref
            // argument.
            msg = "Количество результатов поиска превысило максимальное значение. Будут показаны первые " + numOfNodesToSearch+" результатов.";
        }

        /// <summary>
        /// True when some fact whose context carries this typed member value on the axis fits hc
        /// and has a non-empty value. Exceptions are logged and give false.
        /// </summary>
        public bool ExistFactsOfRemoveTypedMember(HycDimension axis, string member, HyperCubeBO hc)
        {
            try
            {
                var cont = GetFactsWithAxisAndMember(axis, member);
                foreach (var fc in cont)
                    if (CheckIfFactIsAcceptableForHyperCube(fc, hc))
                        if (!string.IsNullOrEmpty(fc.Value))
                            return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error(ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Same test as the overload above, but without the hypercube check, so any such fact with
        /// a value counts.
        /// </summary>
        public bool ExistFactsOfRemoveTypedMember(HycDimension axis, string member)
        {
            try
            {
                var cont = GetFactsWithAxisAndMember(axis, member);
                foreach (var fc in cont)                
                        if (!string.IsNullOrEmpty(fc.Value))
                            return true;                
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error(ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Marks as selected the axis members used by facts that have values and fit hcAll. The
        /// first match clears the selection on every axis, and later matches add to it. If nothing
        /// matches, the existing selection is left unchanged.
        /// </summary>
        public void SetFilterByData(ObservableCollection<Model.Axis> axises, HyperCubeBO hcAll)
        {
            bool isFilted = false;
            foreach (Fact fact in Package.XBRLInstance.Facts)
            {
                if (!string.IsNullOrEmpty(fact.Value) && CheckIfFactIsAcceptableForHyperCube(fact, hcAll))
                {
                    ExplicitMemberCollection explMems = fact.Context.Scenario != null ? fact.Context.Scenario.ExplicitMembers : (fact.Context.Entity.Segment != null ? fact.Context.Entity.Segment.ExplicitMembers : null);
                    TypedMemberCollection typedMems = fact.Context.Scenario != null ? fact.Context.Scenario.TypedMembers : (fact.Context.Entity.Segment != null ? fact.Context.Entity.Segment.TypedMembers : null);
                    foreach (Model.Axis axis in axises)
                    {
                        Model.AxisMember memBers = null;
                        SetElementToTaxonomyObject(axis.Dimension);
                        string axNmsp = GetPrefixByFullNmsp(axis.Dimension.XSD_OfElement.TargetNamespace);
                        string axHref = axis.Dimension.Element.Name;
                        string fullNmsp = axis.Dimension.XSD_OfElement.TargetNamespace;
                        string nmspAndName = Xbrl_Handle.TreeViewTaxonomyBuilder.GetNmspAndNameForTaxObj(axis.Dimension);
                        if (axis.IsTyped)
                        {
                            // The context dimension may be named either by its bare name or by the
                            // namespace-and-name form, but its namespace must equal the full URI.
                            var axFromContext = typedMems == null ? null : typedMems.FirstOrDefault(a => (a.Dimension.Name == axHref || a.Dimension.Name == nmspAndName) && a.Dimension.Namespace == fullNmsp);
                            if (axFromContext != null)
                                memBers = axis.Members.FirstOrDefault(a => a.Label == axFromContext.Value);
                        }
                        else
                        {
                            var axFromContext = explMems == null ? null : explMems.FirstOrDefault(a => (a.Dimension.Name == axHref || a.Dimension.Name == nmspAndName) && a.Dimension.Namespace == fullNmsp);
                            if (axFromContext != null)
                            {
                                string domFromContNmsp = GetPrefixByFullNmsp(axFromContext.Value.Namespace);
                                // Explicit members are found by an Id of the form prefix_name; for
                                // example prefix "p" and name "X" give "p_X", searched at any
                                // depth.
                                memBers = GetDomainOfAxis(axis.Members, domFromContNmsp + "_" + axFromContext.Value.Name);
                            }
                            else
                            {
                                HycDomain dom = null;
                                // When the context has no member for the axis, the dimension's
                                // default member is used if it has one, identified by the part of
                                // its Href after '#'.
                                if (CheckIfDimensionHasDefaultMember(hcAll.Dimensions.FirstOrDefault(d => d.Href == axis.Dimension.Href), out dom))
                                    memBers = GetDomainOfAxis(axis.Members, dom.Href.Split('#')[1]);
                            }
                        }
                        if (memBers != null)
                        {
                            if (!isFilted)
                            {
                                foreach (Model.Axis ax in axises)
                                    ClearFilter(ax.Members);
                                isFilted = true;
                            }
                            memBers.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the current level first, then each child subtree in order, and returns null if
        /// the id occurs nowhere.
        /// </summary>
        private Model.AxisMember GetDomainOfAxis(ObservableCollection<Model.AxisMember> members, string domId)
        {
            Model.AxisMember ax = members.FirstOrDefault(m => m.Id == domId);
            if (ax != null)
                return ax;
            else
            {
                foreach (Model.AxisMember mem in members)
                {
                    ax = GetDomainOfAxis(mem.Members, domId);
                    if (ax != null)
                        return ax;
                }
            }
            return null;
        }
        /// <summary>
        /// Deselects every member at every depth; a null collection ends the recursion.
        /// </summary>
        private void ClearFilter(ObservableCollection<Model.AxisMember> members)
        {
            if (members != null)
            {
                foreach (Model.AxisMember mem in members)
                {
                    mem.IsSelected = false;
                    ClearFilter(mem.Members);
                }
            }
        }

        /// <summary>
        /// The query is deferred: it runs only when the caller enumerates it, and it is
        /// re-evaluated each time.
        /// </summary>
        private IEnumerable<Fact> GetFactsWithAxisAndMember(HycDimension axis, string member)
        {
            var axs = GetContextsWithAxisAndMember(axis, member);            
            var fcs = Package.XBRLInstance.Facts.Where(f => axs.Contains(f.Context));
            return fcs;
        }

        /// <summary>
        /// A context matches when its scenario or its segment (both are checked) has a typed member
        /// for the dimension with this value. The dimension is named bare or in namespace-and-name
        /// form, and its namespace is either the prefix or the full URI.
        /// </summary>
        private IEnumerable<Context> GetContextsWithAxisAndMember(HycDimension dim, string member)
        {
            SetElementToTaxonomyObject(dim);
            string nmsp = GetPrefixByFullNmsp(dim.XSD_OfElement.TargetNamespace);
            string nmspAndName = TreeViewTaxonomyBuilder.GetNmspAndNameForTaxObj(dim);
            string axis = dim.Element.Name;
            string fullnmsp = dim.XSD_OfElement.TargetNamespace;
            var axs = Package.XBRLInstance.Contexts.Where(c =>
                    (c.Scenario != null && c.Scenario.TypedMembers.Where(t => (t.Dimension.Name == axis || t.Dimension.Name == nmspAndName) && t.Value == member && (t.Dimension.Namespace == nmsp || t.Dimension.Namespace == fullnmsp)).Count() > 0) ||
                    (c.Entity.Segment != null && c.Entity.Segment.TypedMembers.Where(t => (t.Dimension.Name == axis || t.Dimension.Name == nmspAndName) && t.Value == member && (t.Dimension.Namespace == nmsp || t.Dimension.Namespace == fullnmsp)).Count() > 0));
            return axs;
        }
        private bool CheckIfFactIsAcceptableForHyperCube(Fact fact, HyperCubeBO cube)
        {
            // A fact fits only if its metric belongs to the cube and its context passes the cube's
            // dimension check.
            if (CheckElements(cube, fact.Metric.Name))
                if (CheckDimensions(cube.Dimensions, fact.Context))
                    return true;
            return false;
        }

        /// <summary>
        /// Unlike GetContextsWithAxisAndMember, this matches the dimension by an XmlQualifiedName
        /// "prefix:local" in the full namespace. It reads the segment only when the scenario is
        /// null, and it considers only contexts that some fact uses.
        /// </summary>
        private List<Fact> GetFactsFactsForTypedDim(HycDimension dim, string mem)
        {
            IEnumerable<Context> cons = Package.XBRLInstance.Facts.Select(f => f.Context).Distinct();
            SetElementToTaxonomyObject(dim);
            string dimNmsp = GetPrefixByFullNmsp(dim.XSD_OfElement.TargetNamespace);
            string dimLm = dim.Element.Name;
            string dimFullNmsp = dim.XSD_OfElement.TargetNamespace;
            XmlQualifiedName dimQname = new XmlQualifiedName(dimNmsp + ':' + dimLm, dimFullNmsp);
            HashSet<Context> contextWithTypedDim = new HashSet<Context>();
            foreach (Context cont in cons)
            {
                if ((cont.Scenario != null && cont.Scenario.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(mem))) ||
                    (cont.Scenario == null && cont.Entity != null && cont.Entity.Segment != null && cont.Entity.Segment.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(mem))))
                    if (!contextWithTypedDim.Contains(cont))
                        contextWithTypedDim.Add(cont);
            }
            // The list is materialized, so the caller can remove entries from Facts while
            // iterating over it.
            List<Fact> facts = Package.XBRLInstance.Facts.Where(p => contextWithTypedDim.Contains(p.Context)).ToList();
            return facts;
        }

        public void RemoveFactsOfRemovedTypedMember(HycDimension axis, string member)
        {
            try
            {
                List<Fact> fcs = GetFactsFactsForTypedDim(axis, member);
                // The change flag is raised only when there is something to remove.
                if (fcs.Count > 0 && Package!=null)
                    Package.ChangesInTreeWereMade = true;
                foreach (Fact fc in fcs)
                {
                    int idx = Package.XBRLInstance.Facts.IndexOf(fc);
                    Package.XBRLInstance.Facts.RemoveAt(idx);
                    Context cont = fc.Context;
                    var tmp = Package.XBRLInstance.Facts.Where(f => f.Context == cont);
                    // A context is dropped once its last fact is gone; contexts still used by
                    // other facts stay.
                    if (tmp.Count() == 0)
                        Package.XBRLInstance.Contexts.Remove(cont);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error(ex.Message, ex);
            }
        }

        public void RenameFactsOfRenamedTypedMember(HycDimension dim, string memberOld, string memberNew)
        {
            try
            {
                SetElementToTaxonomyObject(dim);
                // The context list is materialized before values change. Otherwise the lazy filter
                // on memberOld would re-evaluate while the values are being rewritten.
                var Cont = GetContextsWithAxisAndMember(dim, memberOld).ToList();
                string nmsp = GetPrefixByFullNmsp(dim.XSD_OfElement.TargetNamespace);
                string nmspAndName = Xbrl_Handle.TreeViewTaxonomyBuilder.GetNmspAndNameForTaxObj(dim);
                string axis = dim.Element.Name;
                string fullnmsp = dim.XSD_OfElement.TargetNamespace;
                foreach (Context cont in Cont)
                {
                    // The scenario wins; otherwise the typed members are read from the segment.
                    TypedMemberCollection typedMems = cont.Scenario == null ? cont.Entity.Segment.TypedMembers : cont.Scenario.TypedMembers;
                    // Only the first matching typed member in each context is renamed.
                    typedMems.FirstOrDefault(t => (t.Dimension.Name == axis || t.Dimension.Name == nmspAndName) && t.Value == memberOld && (t.Dimension.Namespace == nmsp || t.Dimension.Namespace == fullnmsp)).Value = memberNew;
                    // The context's dictionary entry is refreshed after its member value changes.
                    Package.XBRLInstance.Contexts.UpdateDictContext(cont);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// Функция удаления кортежей для измерения с типизированным членом.
        /// </summary>
        public void RemoveTupleTypedMember(HycDimension axis, string member)
        {
            try
            {
                IDataService dataService = ServiceLocator.Current.GetInstance<IDataService>();
                // The prefix is resolved to its URI, giving a "uri:local" key used both to look up
                // the tuple member and to match Z-axis constraint aspects.
                string[] axNmsp = GetNmspAndNameForTaxObj(axis).Split(new Char[] { ':' });
                string ns = dataService.TaxonomyInfo.Taxonomy.NamsepaceManager.LookupNamespace(axNmsp[0]);
                string localPart = axNmsp[1];

                Model.TupleMember delMember = Model.TupleMember.GetTupleMemberDimension(dataService, ns + ":" + localPart, member, null, false);
                var allTbs = Package.TableTuples.Values;
                foreach (List<Model.TableTuples> ttList in allTbs)
                {
                    // Iterating a snapshot of the list; the ids are also copied with ToArray
                    // before DelTuplesById changes Tuples.
                    foreach (Model.TableTuples Tbs in ttList.ToArray())
                    {
                        var ids = Tbs.Tuples.Where(ts => ts.Member2.Equals(delMember))
                            .Select(ts => ts.Member2.Id);
                        foreach (string id in ids.ToArray())
                            Tbs.DelTuplesById(id);
                    }
                }
                // Second pass: removes whole table sets whose Z-axis header is constrained on this
                // dimension and labelled with the removed member. The ToArray snapshot allows
                // Remove inside the loop.
                foreach (List<Model.TableTuples> ttList in allTbs)
                {
                    foreach (Model.TableTuples Tbs in ttList.ToArray())
                    {
                        if (Tbs.AxisZ != null)
                        {
                            foreach (Model.AxisZ axZ in Tbs.AxisZ.AxisZHeaders)
                            {
                                var z = axZ.Headercell.constraint.Where(p => p.aspect == ns + ":" + localPart);
                                if (z.Any())
                                {
                                    if (axZ.Label == member)
                                    {
                                        ttList.Remove(Tbs);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error(ex.Message, ex);
            }
        }                
    }
}
