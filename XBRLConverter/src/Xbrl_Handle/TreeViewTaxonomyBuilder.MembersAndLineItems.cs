/*
 * Builds the member and line-item levels of a taxonomy tree view and keeps the fact and value
 * dictionaries in step with it. AddMembersNodes walks a dimension's domain tree depth-first,
 * creating a member node per domain, and drops members whose every non-abstract line item falls
 * under an applying exclusion hypercube. AddLineItem and AddLineItemSubtree then hang line-item
 * leaves under member nodes, re-sorting children by Order after each insertion. Facts share
 * ValueClass objects through a parent list, so past-period values are looked up by key before
 * being created, and deletion removes a value object only after its last parent is gone. Label
 * lookup helpers resolve display text from label linkbases and preferred roles.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TaxonomyReader;
using TaxonomyReaderApp;
using XBRLConverter.Instance;
using XBRLConverter.Model;
#endregion

namespace XBRLConverter.Xbrl_Handle
{
	public partial class TreeViewTaxonomyBuilder   
	{
	    /// <summary>
	    /// Collects every label, across all label linkbases of every schema in
	    /// TaxonomyAndAllImportsWithLabelsOnly, whose Href exactly equals conceptHref; the result
	    /// is empty when none match.
	    /// </summary>
	    public List<LabelBO> FindLabelsByHRef(String conceptHref, string langCode)
	    {
            var res = new List<LabelBO>();

            foreach (XsdBO xsd in TaxonomyAndAllImportsWithLabelsOnly)
            {
                foreach (LabelLinkbaseBO labelLink in xsd.LabLink)
                {
                    List<LabelBO> labels;
                    // Both branches require an exact Href match; the length comparison is only a
                    // cheap prefilter before string equality.
                    if(String.IsNullOrEmpty(langCode))
                        labels = labelLink.Labels.Where(l => l.Href.Length == conceptHref.Length).Where(l => l.Href == conceptHref).ToList();
                    else
                        labels = labelLink.Labels.Where(l => l.Href.Length == conceptHref.Length).Where(l => l.Href == conceptHref && l.Language == "ru").ToList();

                    res.AddRange(labels);
                }
            }
            return res;
	    }
        

		/// <summary> Finding appropriate label for the locator-element in the linkbase
		/// </summary>
        public static string GetBestLabel(List<LabelBO> labels, string[] preferredRoles, string defaultLabel)
		{
			//just to make the last label not null
			var res = defaultLabel;
			// One slot per preferred role, in priority order; a slot holds the last label seen
			// with that role.
			var labelsIndexes = new string[preferredRoles != null ? preferredRoles.Length : 0];

			// Example: preferredRoles {terse, verbose} with labels (LABEL "A", verbose "B") fills
			// slots {null, "B"}, so "B" is returned; with no preferred roles the first LABEL-role
			// label ends the scan and wins.
			foreach (var l in labels)
			{
				//if its a standard label - we set it by defauklt
				if (l.LabelRole.Equals(LABEL))
				{
					res = l.Label;
					if (labelsIndexes.Length == 0)
					{
						// With no preferred roles nothing else can beat the standard label, so
						// scanning stops.
						break;
					}
				}

				if (preferredRoles != null)
				{
					for (int i = 0; i < preferredRoles.Length; i++)
					{
						if (preferredRoles[i] == l.LabelRole)
						{
							labelsIndexes[i] = l.Label;
						}
					}
				}

			}

			// Preferred roles win over the standard label in array order; the standard label, and
			// then defaultLabel, are only fallbacks.
			foreach (var labi in labelsIndexes)
				if (!String.IsNullOrEmpty(labi))
					return labi;
			//and return the right one
			return res;
		}

		/// <summary>
		/// Depth-first search of a domain tree that sets domFound when any domain, at any depth,
		/// appears in the path list as axisMemBegin plus the element name, e.g. "Axis__Member".
		/// </summary>
		private void CheckIfDomainInElementPath(List<string> axisesMemsPath, List<HycDomain> domains, string axisMemBegin, ref bool domFound)
		{
			HycDomain dom;
			string axisMem;
			for (int j = 0, l = domains.Count; j < l; j++)
			{
				dom = domains[j];

				// SetElementToTaxonomyObject runs before dom.Element is read.
				SetElementToTaxonomyObject(dom);
				axisMem = axisMemBegin + dom.Element.Name;
				if (axisesMemsPath.Exists(a => a == axisMem))
				{
					domFound = true;
					break;
				}

				if (dom.ChildDomains != null && dom.ChildDomains.Count > 0)
				{
					CheckIfDomainInElementPath(axisesMemsPath, dom.ChildDomains, axisMemBegin, ref domFound);
					// Stops the sibling loop as soon as a nested call found a match.
					if (domFound)
						break;
				}

			}
		}

		/// <summary>
		/// Creates or links a past-period value object for every fact in Facts for the given
		/// period.
		/// </summary>
		public void AddFactsForPastPeriod(ContextPeriod period)
		{
			foreach (var pair in Facts)
				AddFactValueObjectForPastPeriod(period, pair.Value);
		}

		/// <summary>  value that would be set to input fact 
		///period - period item=past period
		///fact   - present fact 
		/// </summary>
		public void AddFactValueObjectForPastPeriod(ContextPeriod period, FactValue fact)
		{
			// pastendDate stays null for instant facts, so their key holds only one date.
			DateTime? pastStartDate = null, pastendDate = null;
            //Если факт относится к Duration периоду, то берём даты начала и конца периода,
            //иначе если факт относится к point(instant) периоду, то необходимо проанализировать, на какую дату указывает
            //закладка: для начала периода - на день раньше даты начала, для конца - дата конца без изменения

			if (fact.PeriodType == XsdPeriodType.DURATION)
			{
				pastStartDate = period.StartDate;
				pastendDate = period.EndDate;
			}
			else
			{
				// For an instant fact at the start of the period the date is the day before
				// StartDate, e.g. a period starting on the first of a month gives the last day of
				// the previous month.
				if (fact.IsForStartOfPeriod(Package))
					pastStartDate = period.StartDate.AddDays(-1);
				else
					pastStartDate = period.EndDate;
			}



			//создание ключа из декорированного контекстом, но не датами, пути + обрезанной даты + даты начала и конца периода переноса факта
			string keyPastFact = ValueClass.GetKey(fact.KeyPathWithoutDate, pastStartDate, pastendDate);
			ValueClass pastVal;

			// Several facts can resolve to the same key; the existing value object then gains this
			// fact as a parent instead of being duplicated.
			if (!FactValueObjects.TryGetValue(keyPastFact, out pastVal))
			{
				pastVal = new ValueClass(fact.ElType, fact.Pattern);
				AddFactValueObjectValue(pastVal, keyPastFact, fact, period.Name, false);
			}
			else
				pastVal.AddParent(fact, false, period.Name);

			// Keyed by period name; DeleteFactValue later uses these keys as the periodName when
			// detaching the fact.
			fact.PastValues.Add(period.Name, pastVal);
		}


		/// <summary>  Delete a fact and Its FactValue object from dictionaries that store Fact and Value collections
		///_fact -factValue to delete
		/// </summary>
		public void  DeleteFactValue(FactValue _fact)
        {
            // The present value and additional value are detached with an empty period name, past
            // values with their period name.
            DeleteFactValueObject(_fact.Value, _fact, "");
            DeleteFactValueObject(_fact.AdditionalValue, _fact,"");
            //remove FactValueObject of past value
            foreach (KeyValuePair<String, ValueClass> pair in _fact.PastValues)
                DeleteFactValueObject(pair.Value, _fact, pair.Key);
            Facts.Remove(_fact.KeyPath);
        }

		/// <summary> Removes the fact from the value object's parents and deletes the value object when no parents are left
		/// </summary>
		public void DeleteFactValueObject(ValueClass valObjToRemove, FactValue _fact,  string periodName )
		{
			if (valObjToRemove == null) 
				return;
			
			// A value object may be shared by several facts; it leaves FactValueObjects only once
			// no parent remains.
			valObjToRemove.RemoveParent(_fact, periodName );
			if (!valObjToRemove.HasParents)
				FactValueObjects.Remove(valObjToRemove.Key);
		}


        /// <summary> Returns all members'&axises' Path for input node during axis&members building 
        /// </summary>
		private List<string> GetListOfAxismembersPath(TreeViewItem node1, List<string> axisesMemsPath)
		{
			// Keeps only the nearest member per axis: walking upward, an ancestor member on an
			// axis that already has an entry is skipped.
			string startWith = node1.AxisName + "__";

			if (node1.IsMember && axisesMemsPath.FirstOrDefault(a => a.StartsWith(startWith)) == null)
				axisesMemsPath.Add(node1.AxisName + "__" + node1.NameForInstance);

			// Recursion climbs through members and line items and stops at the first ancestor that
			// is neither. Example: M2 under M1 on axis A gives just "A__M2".
			if (node1.IsMember || node1.IsLineItem)
				axisesMemsPath = GetListOfAxismembersPath(node1.Parent, axisesMemsPath);

			return axisesMemsPath;
		}

        /// <summary> Validates dimension elements' LineItem ,that was not a part of an earlier built members
        /// </summary>
		public static HycElement IsLineItem(string href, DefinitionLinkBO definition)
		{
			// Searches only hypercubes with ArcRole.ALL; the primary element itself is never
			// compared, only its descendants.
			if (definition.HyperCubes == null || definition.HyperCubes.Count == 0) return null;
			var hyperCubesAll = definition.HyperCubes.Where(h => h.ArcRole == ArcRole.ALL);
			foreach (var h in hyperCubesAll)
			{
				if (h.HycPrimElement.Children == null) continue;
				foreach (var x in h.HycPrimElement.Children)
				{
					if (href == x.Href) return x;
					var b=IsLineItem(href, x.Children);
					if (b != null)
						return b;
				}
			}
			return null;
		}

		/// <summary>
		/// Depth-first search through a child list, returning the first element with the same Href
		/// or null.
		/// </summary>
		private static HycElement IsLineItem(string href, List<HycElement> children)
		{
		    if (children == null) return null;
			foreach (var x in children)
			{
				if (href == x.Href) return x;
			    var rez = IsLineItem(href, x.Children);
			    if (rez != null)
			        return rez;
			}
		    return null;
		}

        /// <summary>Builds domains in a  simple hierarchical parent-children order
        /// </summary>
        private bool AddMembersNodes(TreeViewItem node, List<HycDomain> domains, string axisName, string namespacePrefix, 
			CancellationToken token, HycDimension dimension, bool shouldCheckExclusions, List<HyperCubeBO> exclusions, List<string> axisesHrefsBuilt, List<HycElement> hycElements, List<HycDimension> filteredDimensions)
		{
			// Returns true when at least one member node was kept under node, either with member
			// children or with a placeholder child.
			if (domains == null || domains.Count == 0 ) return false;
			bool hasMemberChilds = false;
			foreach (var member in domains)
			{

				if (token.IsCancellationRequested)
				{
					break;
				}

				TreeViewItem memberNode;

				if (member.IsTyped)
				{
					memberNode = new TreeViewItem(member.DisplayName)
					{
						IsAbstract = true,
						NameForInstance = member.DisplayName,
						NamespacePrefix = namespacePrefix,
						IsMemberTyped = true,
						TypedDomainRef = dimension.TypedDomainRef,
						TypedDomainRefNmsp = dimension.TypedDomainRefNmsp,
					};
				}
				else
				{
					var memberLabel = SetElementToTaxonomyObjectAndGetLabel(member);
					// Falls back to Domain_Label when no label is found for the member.
					memberNode = new TreeViewItem(string.IsNullOrEmpty(memberLabel) ? member.Domain_Label : memberLabel,
                        member.Href, true)
					{
						NameForInstance = member.Element.Name,
						NamespacePrefix = GetPrefixByFullNmsp(member.XSD_OfElement.TargetNamespace)

					};
				}
				memberNode.AxisName = axisName;
				memberNode.AxisNamespace = namespacePrefix;
				memberNode.DimensionHref = dimension.Href;
				// Parent is set before the exclusion check because GetListOfAxismembersPath walks
				// Parent links from this node.
				memberNode.Parent = node;
				memberNode.IsMember = true;



                bool shouldDeleteTreeViewNode = false;

				// Exclusions are checked only for non-typed members; the single & evaluates both
				// operands.
				if (!member.IsTyped&shouldCheckExclusions)
				{
                    if (exclusions.Count > 0)
					{

                        // ищем тот hyperCube (hyperCube может быть несколько в одной definitionLink), в котором нет исключений
                        // это идентификация excluded axis member
                        var excludedAxisMembers = new List<string>();
						GetListOfAxismembersPath(memberNode, excludedAxisMembers);

						// The member is dropped unless some non-abstract line item has no applying
						// exclusion; with no non-abstract line items it stays marked.
						shouldDeleteTreeViewNode = true; // по-умолчанию считаем, что дерево лишнее - удалить

						// перебираем все line item
						foreach (var hEl in hycElements)
						{
							// игнорим абстрактные элементы
							if (hEl.Element.IsAbstract) continue;

                            // excludes hyperCubes с заданным line item
                            var currentExclusions = exclusions.Where(h => h.HycPrimElement.Href == hEl.Href).ToList();

                            // ищем excludes, где нет не построенных для данного дерева axis
                            // те.е. без исключений членов
                            bool breakFromExclusion = false;
                            // An exclusion applies when every already built dimension of its
                            // hypercube has a domain on this member's path, and any unbuilt
                            // dimension that is in filteredDimensions is covered
                            // domain-for-domain.
                            foreach(var exclusion in currentExclusions)
                            {
                                var notExcludedHCAxises = true;

                                if (exclusion.HyperCubeRef != null)
                                {
                                    // выбираем только те dimensions, которые уже построены
                                    // т.к. для членов необходимо идентифицировать excluded axis members,
                                    // которые должны содержать полный путь до axis - axis->member->long way for m`ember
                                    // axisesHrefsBuilt содержит список построенных axis
                                    var builtDimentions = exclusion.HyperCubeRef.Dimensions.Where(d => axisesHrefsBuilt.Contains(d.Href)).ToList();
                                    foreach (var dim in builtDimentions)
                                    {
										SetElementToTaxonomyObject(dim);
										var dimImplPrefix = GetPrefixByFullNmsp(dim.XSD_OfElement.TargetNamespace);

                                        var prefMem = dim.Element.Name + "__";
										bool domInPath = false;
										// Searches the whole domain tree of the dimension for any
										// "DimName__Member" entry in the member's path.
										CheckIfDomainInElementPath(excludedAxisMembers, dim.Domains, prefMem, ref domInPath);
										if (!domInPath)
										{
											notExcludedHCAxises = false;
											break;
										}
                                    }
                                    if (notExcludedHCAxises)
                                    {
                                        // не все dimensions были построены
                                        if (builtDimentions.Count < exclusion.HyperCubeRef.Dimensions.Count)
                                        {
                                            // для того, чтобы breakFromExclusion = true,
                                            // необходимо убедиться, что notBuiltDimentions не содержит
                                            // domain, который отсутствует в notCurrentDomains

                                            var notBuiltDimentions = exclusion.HyperCubeRef.Dimensions
                                                                    .Where(d => !axisesHrefsBuilt.Contains(d.Href) && 
                                                                        filteredDimensions.FirstOrDefault(fd=>fd.Href == d.Href) != null).ToList();

                                            var allDomainsFilteredDimAreInDimFromExclusion = true;
                                            foreach(var dimNotYetBuiltFromExcl in notBuiltDimentions)
                                            {
                                                var dim = filteredDimensions.FirstOrDefault(d=>d.Href == dimNotYetBuiltFromExcl.Href);
                                                if (AllDomainsFromFilteredDimensionAreInDimensionFromExclusion(dim.Domains, dimNotYetBuiltFromExcl.Domains) == false)
                                                {
                                                    allDomainsFilteredDimAreInDimFromExclusion = false;
                                                    break;
                                                }
                                            }
                                            if (allDomainsFilteredDimAreInDimFromExclusion == true)
                                            {
                                                breakFromExclusion = true;
                                            }
                                        }
                                        else
                                        {
                                            // All dimensions of the exclusion hypercube are built
                                            // and matched, so this line item is excluded.
                                            breakFromExclusion = true;
                                        }
                                        if (breakFromExclusion)
                                        {
                                            break;
                                        }
                                    }


                                }


                            }
                            // A line item with no applying exclusion keeps the member visible, so
                            // further line items need not be checked.
                            if (!breakFromExclusion)
                            {
                                shouldDeleteTreeViewNode = false;
                                break;
                            }
						}
					}
				}
                // Added before recursion so child members attach beneath it; it may be removed
                // again below.
                node.Children.Add(memberNode);

				// Order -1 sorts members ahead of children with higher Order when AddLineItem
				// reorders by Order.
				memberNode.Order = -1;

				if (!dimension.IsTyped)
				{
					HycDimension defDim = null;
					int dDlen = DefaultDimensions.Count;
					// A default dimension matches when its Href ends with prefix_axis, e.g.
					// "ifrs_SegmentsAxis" matches "...#ifrs_SegmentsAxis".
					string dimImpl = namespacePrefix + "_" + axisName;
					int dimlen = dimImpl.Length;
					int href_find = 0;
					int href_len = 0;
					for (int j = 0; j < dDlen; j++)
					{
						defDim = DefaultDimensions[j];
						href_len = defDim.Href.Length;
						href_find = defDim.Href.IndexOf(dimImpl, StringComparison.Ordinal);
						if (href_find != -1 && (href_find + dimlen) == href_len)
						{
							break;
						}
						defDim = null;
					}
					// Only the top-level domains of the default dimension are compared with the
					// member's Href.
					if (defDim != null && defDim.Domains != null && defDim.Domains.FirstOrDefault(d => d.Href == member.Href) != null)
						memberNode.IsDefaultMember = true;
				}

				// A member with kept member children stays even if it was marked for deletion.
				if (AddMembersNodes(memberNode, member.ChildDomains, axisName, namespacePrefix, token, dimension, shouldCheckExclusions, exclusions, axisesHrefsBuilt, hycElements, filteredDimensions))
				{
					memberNode.IsMemberParent = true;
					hasMemberChilds = true;
				}
				else
				{
                    // A leaf member marked for deletion is removed; otherwise it gets the node
                    // from CreateEmptyNodeForArrowToBeShown and counts as kept.
                    if (shouldDeleteTreeViewNode)
						node.Children.Remove(memberNode);
					else
					{
						memberNode.Children.Add(CreateEmptyNodeForArrowToBeShown());
						hasMemberChilds = true;
					}
				}
			}
			return hasMemberChilds;
		}

        // если domainsFromFilter - null, то они покрыты domainsFromExclusion
		private bool AllDomainsFromFilteredDimensionAreInDimensionFromExclusion(List<HycDomain> domainsFromFilter, List<HycDomain> domainsFromExclusion)
		{
            // A null or empty filter list counts as covered.
            if (domainsFromFilter == null || domainsFromFilter.Count == 0)
                return true;
            else
            {
                // ищем currentDomains в excluded axis
                // если нет - return false
    			foreach(var dom in domainsFromFilter){
                    // Every domain, including nested child domains, is compared only with the
                    // top-level list of domainsFromExclusion.
                    if (domainsFromExclusion.FirstOrDefault(d => d.Href == dom.Href) == null)
                    {
                        return false;
                    }
                    else
                    {
                        if(dom.ChildDomains != null && dom.ChildDomains.Count>0)
                        if (AllDomainsFromFilteredDimensionAreInDimensionFromExclusion(dom.ChildDomains, domainsFromExclusion) == false)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
		}

		/// <summary>
		/// Linear search of the hypercube's dimensions by Href; null when none matches.
		/// </summary>
		public static HycDimension IsAxis(string href, HyperCubeBO hcAll)
		{
			foreach (var d in hcAll.Dimensions)
				if (d.Href == href) return d;
			return null;
		}



        /// <summary>Gets all appropritare attributes of the node 
        /// </summary>
		private void SetNodeAttributes(ElementBO el, TreeViewItem node)
		{
			// A null element leaves the node abstract with its other attributes unchanged.
			if (el != null)
			{
				node.IsAbstract = el.IsAbstract;
				if (String.IsNullOrEmpty(node.Href)) node.Href = el.Href;
				SetFactNameAttributes(el, node.Fact);
				// Abstract elements get name attributes only; period, type and unit are set just
				// for concrete ones.
				if (node.IsAbstract) return;
				SetFactAttributes(el, node.Fact);

			}
			else node.IsAbstract = true;
		}

		public void  SetFactNameAttributes(ElementBO el, FactValue fact)
		{
			fact.NameForInstance = el.Name;
			// The prefix is the Id text before the first underscore, e.g. "ifrs-full_Assets" gives
			// "ifrs-full"; an Id without an underscore is used whole.
			fact.NamespacePrefix = el.Id.Split('_')[0];
		}

        /// <summary> Gets periodType,unit ,type and other attributes of a fact
        /// </summary>
		public void SetFactAttributes(ElementBO el, FactValue fact)
		{
			fact.PeriodType = el.PeriodType;
			fact.ElType = el.Type;
			fact.ElType_str = el.Type_str;
			fact.Nillable = el.Nillable;
			fact.EnumRole = el.EnumRole;
			fact.Pattern = el.Pattern;
			// SetUnit reads fact.ElType, so it has to run after ElType is assigned above.
			SetUnit(fact);
			if (el.PeriodType.Equals(XsdPeriodType.INSTANT))
				fact.ReportDate = ReportDateEnd;
		}

        /// <summary> Set unit to the fact accordin to its type
        /// </summary>

		private void SetUnit(FactValue fact)
		{
			// Date, DateTime and Language facts get PureUnit; types not listed here keep whatever
			// unit they had.
			if (fact.ElType == XsdType.Date || fact.ElType == XsdType.DateTime || fact.ElType == XsdType.Language)
			{
				fact.SetUnit(PureUnit);
				return;
			}
			if (fact.ElType == XsdType.Number) fact.SetUnit(fact.GetDefUnit());
			if (fact.ElType == XsdType.Monetary) fact.SetUnit(PureUnit);
			if (fact.ElType == XsdType.Shares) fact.SetUnit(SharesUnit);
		}

        /// <summary> Adding LineItem for Typed or BlockAxis-separate handling for them
        /// </summary>
		private void AddLineItem(XsdBO taxonomy, TreeViewItem node, HycElement lineItemDef, List<PresentationBO> lineItemPrs, 
                                    HyperCubeBO hcAll, bool hasNoAxis, bool buildForTyped, CancellationToken token, List<HyperCubeBO> exclusions)
		{
			// Above the leaf level the call descends only into children flagged IsAbstract until a
			// node with no member children is reached.
			if (node.Children != null && node.Children.FirstOrDefault(n => n.IsMember) != null)
			{
				var nodes = node.Children;
				for (int j = 0; j < nodes.Count(); j++)
				{
					if (token.IsCancellationRequested)
					{
						break;
					}
					var childNode = nodes[j];
					if (childNode.IsAbstract) AddLineItem(taxonomy, childNode, lineItemDef, lineItemPrs, hcAll, hasNoAxis, buildForTyped, token, exclusions);
				}
			}
			else
			{
				string AxisName = node.AxisName;
				TreeViewItem mem = node;
				string lineItemLbl = "";

			    SetElementToTaxonomyObject(lineItemDef);

				if (lineItemDef.Element == null) return;
				
				// Each presentation arc without a label gets one for its preferred role; without
				// arcs a single label with an empty role is used.
				if (lineItemPrs != null && lineItemPrs.Count > 0)
				{
					for (int k = 0, m = lineItemPrs.Count; k < m; k++)
					{
						var pr = lineItemPrs[k];
                        if (string.IsNullOrEmpty(pr.Label))
                        {
                            pr.Label = GetLabel(lineItemDef.Href, pr.PreferredLabelRole, lineItemDef.XSD_OfElement);
                        }
					}
				}
				else
				{
				    if (String.IsNullOrEmpty(lineItemDef.Label))
				        lineItemLbl = GetLabel(lineItemDef.Href, "", lineItemDef.XSD_OfElement);
				    else
				        lineItemLbl = lineItemDef.Label;
				}


				// Adds the leaf under the starting member and each ancestor member on the same
				// axis; hasNoAxis forces one pass even when the node is not such a member.
				while ((mem.IsMember & mem.AxisName == AxisName) | hasNoAxis)
				{
					if (token.IsCancellationRequested)
					{
						break;
					}
					if (lineItemPrs != null && lineItemPrs.Count > 0)
					{
						for (int k = 0, m = lineItemPrs.Count; k < m; k++)
						{
							var lineItemPr = lineItemPrs[k];
                            // An equal Href blocks insertion unless the existing child has
                            // START_LABEL and a different role, so a start-label row and
                            // another-role row can coexist.
                            if (mem.Children.ToList().FirstOrDefault(childNode => childNode.Href == lineItemDef.Href &&
                                (childNode.PreferredLabelRole != START_LABEL || (childNode.PreferredLabelRole == lineItemPr.PreferredLabelRole))) == null)
                                AddLineItemLeaf(taxonomy, mem, lineItemDef, 
                                    lineItemPr, hcAll, lineItemDef.Element,
                                    lineItemPr.Label, lineItemPr.PreferredLabelRole, buildForTyped, exclusions);
						}
					}
					else
                        if (mem.Children.ToList().FirstOrDefault(childNode => childNode.Href == lineItemDef.Href) == null)
                            AddLineItemLeaf(taxonomy, mem, lineItemDef, null, hcAll, lineItemDef.Element, lineItemLbl, "", buildForTyped, exclusions);



					var curChildren = mem.Children;
                    // Children are rebuilt sorted by Order after each insertion pass.
                    mem.Children = new ChildrenCollection(curChildren.OrderBy(pr => pr.Order));
					mem = mem.Parent;

					// Cleared so hasNoAxis can force at most the first iteration.
					hasNoAxis = false;
				}
			}
		}

		/// <summary>
		/// Same label resolution and leaf insertion as AddLineItem, but only for the given node,
		/// without descending into members or climbing ancestors.
		/// </summary>
		private void AddLineItemSubtree(XsdBO taxonomy, TreeViewItem node, HycElement lineItemDef, List<PresentationBO> lineItemPrs, 
                                          HyperCubeBO hcAll, bool buildForTyped, CancellationToken token, List<HyperCubeBO> exclusions)
		{
            
			string lineItemLbl = "";
            SetElementToTaxonomyObject(lineItemDef);

            if (lineItemDef.Element == null) return;

			if (lineItemPrs != null && lineItemPrs.Count > 0)
			{
				for (int k = 0, m = lineItemPrs.Count; k < m; k++)
				{
					var pr = lineItemPrs[k];
					if (string.IsNullOrEmpty(pr.Label))
					{
					    pr.Label = GetLabel(lineItemDef.Href, pr.PreferredLabelRole, lineItemDef.XSD_OfElement);
					}
				}
			}
			else
			{
			    if (String.IsNullOrEmpty(lineItemDef.Label))
				    lineItemLbl = GetLabel(lineItemDef.Href, "", lineItemDef.XSD_OfElement);
			    else
			        lineItemLbl = lineItemDef.Label;
			}

			// Cancellation is checked only after labels were resolved, so labels may already be
			// written to the presentation arcs.
			if (token.IsCancellationRequested)
			{
				return;
			}

			if (lineItemPrs != null && lineItemPrs.Count > 0)
			{
				for (int k = 0, m = lineItemPrs.Count; k < m; k++)
				{
					var lineItemPr = lineItemPrs[k];
					if (node.Children.ToList().FirstOrDefault(childNode => childNode.Href == lineItemDef.Href &&
													  (childNode.PreferredLabelRole != START_LABEL || (childNode.PreferredLabelRole == lineItemPr.PreferredLabelRole))) == null)
                        AddLineItemLeaf(taxonomy, node, lineItemDef,
							lineItemPr, hcAll, lineItemDef.Element,
							lineItemPr.Label, lineItemPr.PreferredLabelRole, buildForTyped, exclusions);
				}
			}
			else
				if (node.Children.ToList().FirstOrDefault(childNode => childNode.Href == lineItemDef.Href) == null)
					AddLineItemLeaf(taxonomy, node, lineItemDef, null, hcAll, lineItemDef.Element, lineItemLbl, "", buildForTyped, exclusions);

			var curChildren = node.Children;
            // Re-sorts the node's children by Order so the new leaves take their place.
            node.Children = new ChildrenCollection(curChildren.OrderBy(pr => pr.Order));

			node = node.Parent;
		}
    }
}
