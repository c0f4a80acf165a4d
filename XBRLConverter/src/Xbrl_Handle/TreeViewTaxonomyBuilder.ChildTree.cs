/*
 * Builds the child nodes of a taxonomy tree view on demand, picking one of three paths by the kind
 * of node being expanded. For a table node it filters the hypercube's dimensions, may stop when
 * exclusions close every fact, then expands the first axis or, with no axes, the line items. For a
 * member node it walks up to the owning table and expands the next axis or, after the last axis,
 * the line items. For a plain node it copies presentation children, or replaces them all with one
 * table node when a hypercube applies. Expansion state (filtered dimensions, built axes, elements,
 * exclusion flag) lives on the table node and member nodes read it from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaxonomyReader;
using System.Xml;
using TaxonomyReaderApp;
using System.Threading;
using XBRLConverter.Services;
using XBRLConverter.XbrlObjects;
using XBRLInstance;
using XBRLConverter.Model;
using XBRLConverter.Converter;
using XBRLConverter.ETC;
using XBRLConverter.AdditionalServices;
using XBRLConverter.Factories;
using XBRLConverter.Utility;
using XBRLConverter.Exceptions;
using XBRLConverter.Taxonomy.Dimension;

namespace XBRLConverter.Xbrl_Handle
{
	public partial class TreeViewTaxonomyBuilder
	{
		/// <summary>
		/// Recursion back into this method happens only for a presentation child whose href matches
		/// the first DomainMember hypercube; every other child with descendants gets a placeholder
		/// and is expanded later on demand.
		/// </summary>
		public void CreateChildTree(XsdBO taxonomy, PresentationBO presentation, TreeViewItem parentNode, DefinitionLinkBO definition, CancellationToken token)
		{

			if (parentNode.IsTable)
			{
				// h is the table's hypercube only when a definition is supplied.
				HyperCubeBO h = null;
				if (definition != null && parentNode.MyHyperCube != null) h = parentNode.MyHyperCube;

				// Each call on a table restarts the list of expanded axes; AddMembersNodes and
				// member expansions append to it in axis order.
				parentNode.AxisesHrefsAlreadyBuilt = new List<string>();

				// The filtered dimensions are cached on the table node, so the filter is built
				// only on the first expansion; the key passed combines the node href with the
				// extended link role.
				if (parentNode.FilteredDimensions == null || parentNode.FilteredDimensions.Count == 0)
				{
					HyperCubeFilter hyperCubeFilter = HyperCubeFilter.BuildByDefinition(h, this,  parentNode.Href + definition.ExtendedLinkRole, token, definition.ExtendedLinkRole, _data);
					// Returning here leaves FilteredDimensions unassigned, so the next expansion
					// rebuilds the filter.
					if (token.IsCancellationRequested) return;
					parentNode.FilteredDimensions = hyperCubeFilter.GetHyperCubeFilter();
				}

				foreach (HycDimension dim in parentNode.FilteredDimensions)
				{
					if (token.IsCancellationRequested) return;
					// One typed axis is enough to flag the table; the flag is later passed on to
					// AddLineItemSubtree.
					if (dim.IsTyped) parentNode.HasTypedDimension = true;
				}

				List<HycElement> allInstancesOrMembersInDefinition = new List<HycElement>();				
				GetAllElementsOfDefinition(allInstancesOrMembersInDefinition, h.HycPrimElement);

				// The flag stays true only if every non-abstract element is the primary element of
				// some hypercube in this definition; the first concrete element without one clears
				// it and ends the loop.
				parentNode.ShouldCheckExclusionsWhileAddingDomains = true;
				parentNode.HycElements = allInstancesOrMembersInDefinition;
				foreach (HycElement hEl in allInstancesOrMembersInDefinition)
				{
					SetElementToTaxonomyObject(hEl);
					if (!hEl.Element.IsAbstract)
                    {
						if(definition.HyperCubes.FirstOrDefault(hh => hh.HycPrimElement.Href == hEl.Href) == null)
						{
							parentNode.ShouldCheckExclusionsWhileAddingDomains = false;
							break;
						}
					}
				}

				// Exclusions are the hypercubes linked with the NotAll arc role.
				List<HyperCubeBO> exclusions = GetExclusions(definition);

				// When every concrete element is fully excluded, the table is left without
				// children.
				if(parentNode.ShouldCheckExclusionsWhileAddingDomains)
				if (SubtreeIsClosedByExclusions(parentNode.FilteredDimensions, allInstancesOrMembersInDefinition, exclusions))
					return;

				// Only the first filtered axis is expanded here; later axes are built when one of
				// its member nodes is expanded.
				HycDimension hDimension = parentNode.FilteredDimensions.FirstOrDefault();
                if (hDimension != null)
				{
					SetElementToTaxonomyObject(hDimension);
					string hDimensionPrefix = GetPrefixByFullNmsp(hDimension.XSD_OfElement?.TargetNamespace);
					string hdimLabel = hDimension.Element?.Name;
					List<HycDomain> domains = GetDomainsOfDimension(hDimension);
					// The axis href is recorded before AddMembersNodes runs, so the list already
					// contains it during that call.
					parentNode.AxisesHrefsAlreadyBuilt.Add(hDimension.Href);

					AddMembersNodes(parentNode,domains,hdimLabel,hDimensionPrefix, token, hDimension, parentNode.ShouldCheckExclusionsWhileAddingDomains, exclusions, parentNode.AxisesHrefsAlreadyBuilt,parentNode.HycElements, parentNode.FilteredDimensions);
				}

				// A table with no axes shows its line items directly beneath it.
				if(parentNode.FilteredDimensions.Count == 0 && h.HycPrimElement != null)
                {
					// нужно добавить линии
					if (token.IsCancellationRequested) return;

					AddLineItemsSubtree(taxonomy, presentation, parentNode, token, h, exclusions);
				}
			} else if (parentNode.IsMember)
            {
				// взять таблицу и узнать, где мы находимся в иерархии осей
				TreeViewItem pTable = parentNode;
				while (!pTable.IsTable) pTable = pTable.Parent;
				// The passed presentation, definition and taxonomy are replaced with the ones
				// stored on the ancestor table, so a member node needs no context of its own.
				HyperCubeBO h = pTable.MyHyperCube;
				presentation = pTable.MyPresentationBO;
				definition = pTable.MyDefinition;
				taxonomy = pTable.MyTaxonomy;
				// Position of this member's axis in the table's axis order; with three axes, a
				// member of axis 1 expands axis 2 and a member of axis 2 gets line items.
				int index = pTable.FilteredDimensions.IndexOf(pTable.FilteredDimensions.FirstOrDefault(d => d.Href == parentNode.DimensionHref));
				// нужно заполнить все дочерние элементы следующей оси

				if (index < pTable.FilteredDimensions.Count - 1)
                {
					HycDimension nextDim = pTable.FilteredDimensions[index + 1];
					SetElementToTaxonomyObject(nextDim);
					string nextDimPrefix = GetPrefixByFullNmsp(nextDim.XSD_OfElement?.TargetNamespace);
					string nextDimLabel = nextDim.Element?.Name;
					List<HycDomain> domains = GetDomainsOfDimension(nextDim);
					pTable.AxisesHrefsAlreadyBuilt.Add(nextDim.Href);
					// The exclusions passed here use the same NotAll filter as GetExclusions.
					AddMembersNodes(parentNode, domains, nextDimLabel, nextDimPrefix, token, nextDim,pTable.ShouldCheckExclusionsWhileAddingDomains, definition.HyperCubes.Where(hh => hh.ArcRole == ArcRole.NotAll).ToList(), pTable.AxisesHrefsAlreadyBuilt, pTable.HycElements,pTable.FilteredDimensions);
				} else
                {
					if(h.HycPrimElement != null)
                    {
						if (token.IsCancellationRequested) return;

						List<HyperCubeBO> exclusions = GetExclusions(definition);

						AddLineItemsSubtree(taxonomy, presentation, parentNode, token, h, exclusions);
					}
				}
			}
			else
			{ 

				// A plain presentation node without presentation children gets nothing.
				if (presentation.Children == null)
					return;

				List<PresentationBO> children = presentation.Children;

				string elLabel = "";
				HyperCubeBO hc = null;
				ElementBO el = null;
				bool facktAndHCNotExistInfoBase = false;
				bool hcExists = false;
				if (definition != null)
				{
					// The flag is set when the definition has hypercubes and at least one
					// presentation child is an item concept; that case skips the table shortcut
					// below.
					if (definition.HyperCubes.Any())
					{
						hcExists = true;
						foreach (var c in children)
						{
							el = GetElement(c.Href, ref elLabel, true, c.PreferredLabelRole, c.Element_Href_Schema_Path);
							if (el.SubstitutionGroup == XsdSubstitutionGroup.Item && definition != null)
							{
								facktAndHCNotExistInfoBase = true;
								break;
							}
						}
					}
				}

				bool tableNodeAdded = false;
				if (!facktAndHCNotExistInfoBase)
				{
					if(hcExists)
					if (presentation.Element_Title == definition.HyperCubes[0].HypercubeDefinedOn)
					{
						tableNodeAdded = true;

						hc = GetFirstHyperCubeAll(definition);

						if(hc!=null)
						{
							el = GetElement(hc.HypercubeDefinedOnHref, ref elLabel, true, "","");

							// Before clearing, facts of removed children that have a key path but
							// no value are dropped from Facts; facts holding values are kept.
							foreach (TreeViewItem item in parentNode.Children)
								if (item.Fact.KeyPath != null && item.Fact.Value.Value == null)
									Facts.Remove(item.Fact.KeyPath);
							parentNode.Children.Clear();
							// The label falls back to the first hypercube's label when the element
							// label is empty.
							AddTableNode(presentation, parentNode, token, string.IsNullOrEmpty(elLabel) ? definition.HyperCubes[0].Hypercube_Label : elLabel, el, hc, definition, definition.HyperCubes[0].Hypercube_Href);
						}
					}
				}

				// Presentation children are listed only when no table node replaced them.
				if(!tableNodeAdded)
				foreach (var c in children)
				{
					if (token.IsCancellationRequested) return;
					el = GetElement(c.Href, ref elLabel, true, c.PreferredLabelRole, c.Element_Href_Schema_Path);
					// An item child with an All hypercube replaces every child with a table node
					// and ends the loop; without a definition the item is skipped; with a
					// definition but no All hypercube it is added as a plain child.
					if (el.SubstitutionGroup == XsdSubstitutionGroup.Item)
					{
						if (definition != null)
						{
							hc = GetFirstHyperCubeAll(definition);
							if (hc != null)
							{
								el = GetElement(hc.HypercubeDefinedOnHref, ref elLabel, true, "", "");

								foreach (TreeViewItem item in parentNode.Children)
									if (item.Fact.KeyPath != null && item.Fact.Value.Value == null)
										Facts.Remove(item.Fact.KeyPath);
								parentNode.Children.Clear();
								AddTableNode(presentation, parentNode, token, string.IsNullOrEmpty(elLabel) ? c.Element_Label : elLabel, el, hc, definition, c.Href);
								break;
							}
						} else
                        {
							continue;
                        }

					}

					// elLabel is filled by GetElement; the presentation label is used only when it
					// is empty.
					TreeViewItem child = new TreeViewItem(string.IsNullOrEmpty(elLabel) ? c.Element_Label : elLabel, c.Href);
					SetNodeAttributes(el, child);
					parentNode.Children.Add(child);
					child.Parent = parentNode;
					CreateFactOrTakeFromList(child, c.PreferredLabelRole, false);
					// Children with descendants store their context so a later CreateChildTree
					// call can expand them.
					if (c.Children != null && c.Children.Count > 0)
					{
						child.IsSecondLevelTreeElement = true;
						child.MyTaxonomy = taxonomy;
						child.MyPresentationBO = c;
						child.MyDefinition = definition;
						if (definition != null)
						{
							HyperCubeBO table_root = definition.HyperCubes.FirstOrDefault(h => h.ArcRole == ArcRole.DomainMember);
							if (table_root != null && table_root.Hypercube_Href == c.Href)
							{
								CreateChildTree(taxonomy, c, child, definition, token);
								child.IsNodeFilled = true;
							}
							else child.Children.Add(new TreeViewItem("") { IsEmptyTemporaryItem = true, IsAbstract = true});
						}
						else child.Children.Add(new TreeViewItem("") { IsEmptyTemporaryItem = true, IsAbstract = true });
					}
				}
			}
		}

		/// <summary>
		/// Returns true when, for each non-abstract element, some exclusion or a chain of
		/// single-axis exclusions covers all of its filtered domains; with no concrete elements it
		/// returns true.
		/// </summary>
		private bool SubtreeIsClosedByExclusions(List<HycDimension> filteredDimensions, List<HycElement> hycElements, List<HyperCubeBO> exclusions)
        {
			foreach(HycElement hEl in hycElements)
            {
				SetElementToTaxonomyObject(hEl);
				if (hEl.Element.IsAbstract)
					continue;

				List<HyperCubeBO> exclusionsForHEL = exclusions.Where(h => h.HycPrimElement.Href == hEl.Href).ToList();

				bool excusionIncludesAll = false;

				// The per-axis domain lists are rebuilt for each element, so domains removed while
				// checking one element do not affect the next; duplicate axis hrefs would make Add
				// throw.
				Dictionary<string, List<HycDomain>> flattenedHalfFilteredDomains = new Dictionary<string, List<HycDomain>>();
                foreach (HycDimension dim in filteredDimensions)
                {
					List<HycDomain> flattenedHalfFilteredDomainsForHCProps = new List<HycDomain>();
					flattenedHalfFilteredDomainsForHCProps.AddRange(dim.Domains);
					GetAllDomainsWithChildren(flattenedHalfFilteredDomainsForHCProps);
					flattenedHalfFilteredDomains.Add(dim.Href, flattenedHalfFilteredDomainsForHCProps);
				}

				exclusionsForHEL = exclusionsForHEL.Where(e => e.HyperCubeRef != null).ToList();
				// Exclusions with fewer axes are tried first, so single-axis ones can shrink the
				// remaining domains before wider exclusions are tested.
				exclusionsForHEL = exclusionsForHEL.OrderBy(ex => ex.HyperCubeRef?.Dimensions.Count).ToList();

				foreach (HyperCubeBO exclusion in exclusionsForHEL)
				{
					// Despite its name, this flag becomes true when the exclusion does not cover
					// the element: an axis absent from the filter, or a remaining domain absent
					// from the exclusion's domains.
					bool exclusionIncludesDimensions = false;
					if (exclusion.HyperCubeRef != null && exclusion.HyperCubeRef?.Dimensions != null)
                    {
						foreach(HycDimension exclusionDimension in exclusion.HyperCubeRef?.Dimensions)
                        {
							if(flattenedHalfFilteredDomains.ContainsKey(exclusionDimension.Href))
                            {
								List<HycDomain> newDoms = flattenedHalfFilteredDomains[exclusionDimension.Href];
								
								foreach(HycDomain domFromFilter in newDoms)
                                {
									if(exclusionDimension.Domains.FirstOrDefault(d => d.Href == domFromFilter.Href) == null)
                                    {
										exclusionIncludesDimensions = true;
										break;
                                    }
                                }
							} else
                            {
								exclusionIncludesDimensions = true;
								break;
                            }

							if(exclusionIncludesDimensions)
                            {
								break;
                            }
                        }
                    }
					// An exclusion that covers every axis and every remaining domain closes this
					// element.
					if(!exclusionIncludesDimensions)
                    {
						excusionIncludesAll = true;
						break;
                    } else
                    {
						//если исключение имеет одну ось, то мы можем удалить домены, на которые у нас описано исключение, и при дальнейшем поиске исключений они будут игнорироваться
						if(exclusion.HyperCubeRef.Dimensions.Count == 1)
                        {
							if(flattenedHalfFilteredDomains.ContainsKey(exclusion.HyperCubeRef.Dimensions[0].Href))
                            {
								List<HycDomain> newDoms = flattenedHalfFilteredDomains[exclusion.HyperCubeRef.Dimensions[0].Href];

								foreach (HycDomain dom in exclusion.HyperCubeRef.Dimensions[0].Domains)
                                {
									HycDomain domFromFilter = newDoms.FirstOrDefault(d => d.Href == dom.Href);
									if (domFromFilter != null)
										newDoms.Remove(domFromFilter);
                                }
                            }

						}
                    }
				}

				// One element not closed is enough to keep the subtree open.
				if (!excusionIncludesAll)
					return false;
            }
			return true;
        }

		/// <summary>
		/// Adds every descendant domain to the given list in place.
		/// </summary>
		private void GetAllDomainsWithChildren(List<HycDomain> doms)
        {
			if(doms !=null && doms.Count > 0)
            {
				// The loop bound is re-read on each pass, so children appended to the list are
				// visited too; the Contains check keeps domains already listed from being added
				// again.
				for (int i = 0; i < doms.Count; i++)
                {
					HycDomain d = doms[i];
					if (d.ChildDomains == null)
						continue;
					foreach (HycDomain c in d.ChildDomains)
						if (!doms.Contains(c))
							doms.Add(c);
                }
            }
        }

		private static List<HyperCubeBO> GetExclusions(DefinitionLinkBO definition)
		{
			return definition.HyperCubes.Where(h => h.ArcRole == ArcRole.NotAll).ToList();
		}

		/// <summary>
		/// After the line items are added, empty abstract branches are pruned; the pruning result
		/// is not used here.
		/// </summary>
		private void AddLineItemsSubtree(XsdBO taxonomy, PresentationBO presentation, TreeViewItem parentNode, CancellationToken token, HyperCubeBO hcAll, List<HyperCubeBO> exclusions)
		{
					HycElement hyperCubePrimElement = hcAll.HycPrimElement;
					List<PresentationBO> presentationsOfChildLineItemDef = GetPresentationsOfHycElement(presentation, hyperCubePrimElement);
					AddLineItemSubtree(taxonomy, parentNode, hyperCubePrimElement, presentationsOfChildLineItemDef, hcAll, parentNode.HasTypedDimension, token, exclusions);
					HasNonAbstractChildren(parentNode);
		}

		/// <summary>
		/// Returns the presentation itself when it is the primary element, otherwise its direct
		/// children with the same href; it returns an empty list when the presentation or its
		/// children are null.
		/// </summary>
		private static List<PresentationBO> GetPresentationsOfHycElement(PresentationBO presentation, HycElement childLineItemDef)
		{
			List<PresentationBO> presentationOfChildLineItemDef = new List<PresentationBO>();
			if (presentation != null && presentation.Children != null)
			{
				if (presentation.Href == childLineItemDef.Href)
					presentationOfChildLineItemDef = new List<PresentationBO>() { presentation };
				else
					presentationOfChildLineItemDef = presentation.Children.Where(p => p.Href == childLineItemDef.Href).ToList();
			}

			return presentationOfChildLineItemDef;
		}

		/// <summary>
		/// The definition is stored on both the table and its parent, and the empty child lets the
		/// node show an expander before it is filled.
		/// </summary>
		private void AddTableNode(PresentationBO presentation, TreeViewItem parentNode, CancellationToken token, string elLabel, ElementBO el, HyperCubeBO hc, DefinitionLinkBO definitionForTable, String href)
		{
			TreeViewItem tableNode = new TreeViewItem(elLabel, href) { IsTable = true, IsSecondLevelTreeElement = true };
			SetNodeAttributes(el, tableNode);

			parentNode.Children.Add(tableNode);
			tableNode.Parent = parentNode;
			tableNode.MyDefinition = definitionForTable;
			parentNode.MyDefinition = definitionForTable;
			tableNode.MyPresentationBO = presentation;
			tableNode.ElementInTaxonomy = el;
			tableNode.MyHyperCube = hc;

			tableNode.Children.Add(CreateEmptyNodeForArrowToBeShown());
			PrepareHyperCubeForFiltering(token, hc, definitionForTable, tableNode);

			// A hypercube with no axes is marked so the table node can be handled as one without
			// axes.
			if (hc.Dimensions.Count == 0)
				tableNode.IsNodeWithDefinitionWithNoAxises = true;
		}

		/// <summary>
		/// Keeps the file name and the fragment, so "dir/a.xsd#el" becomes "a.xsd#el"; an href with
		/// no '#' makes spl[1] throw.
		/// </summary>
		private string GetConverterHref(string fullHref)
		{
            string[] spl = fullHref.Split(new char[] { '#' });

			string x = Path.GetFileName(spl[0]) + "#" + spl[1];
			return x;
		}

		/// <summary>
		/// Fills domains only for axes that have none and whose referenced hypercube has no axes;
		/// axes already holding domains are left as they are.
		/// </summary>
		public void PrepareHyperCubeForFiltering(CancellationToken token, HyperCubeBO hc, DefinitionLinkBO definitionForTable, TreeViewItem childNode)
		{
			if (hc.Dimensions != null && hc.Dimensions.Count > 0)
			{
				foreach (HycDimension dim in hc.Dimensions)
				{

					if (dim.Domains == null || dim.Domains.Count == 0)
					{
						if(dim.HyperCubeRef != null && dim.HyperCubeRef.Dimensions != null && dim.HyperCubeRef.Dimensions.Count > 0)
                        {
							continue;
                        }

						string lab = "";
						// A typed axis is recognised by a non-empty typedDomainRef on its schema
						// element and gets no member domains.
						ElementBO elToFillDimensions = GetElement(dim.Href, ref lab, false);
						//заполняем домены для оси, на основе DM_Link и запихиваем в иерархию
						if(elToFillDimensions != null && !string.IsNullOrEmpty(elToFillDimensions.TypedDomainRef))
						{
							dim.IsTyped = true;
							if (dim.Domains == null)
								dim.Domains = new List<HycDomain>();
							SetTypedDomainRef(definitionForTable, dim);
						} else
                        {
							// Explicit axes take their members from the dimension-member links
							// whose role equals the table definition's extended link role,
							// matching the axis by Dimension_Title against the qualified name.
							Taxonomy.Link link = _data.TaxonomyInfo.Taxonomy.Dimensions.DimensionMembers.DmByLink.Keys.Where(p => p.role == definitionForTable.ExtendedLinkRole).FirstOrDefault();
							var dimValues = _data.TaxonomyInfo.Taxonomy.Dimensions.DimensionMembers.DmByLink[link];
							XmlQualifiedName axesLabel = dimValues.Keys.Where(p => p.Name == dim.Dimension_Title).FirstOrDefault();
							if (axesLabel != null)
							{
								foreach (DimensionMember member in dimValues[axesLabel].Values)
								{
									DimensionExplicitMember expMember = member as DimensionExplicitMember;
									if (expMember != null)
									{
										Taxonomy.IConcept memberConcept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(expMember.Qname);
										string label = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHref(memberConcept.href, "ru", LABEL).FirstOrDefault();

										// Each explicit member becomes a flat domain with an empty
										// child list; Href is shortened by GetConverterHref while
										// Initial_Domain_Href keeps the full href.
										HycDomain parDom = new HycDomain(){
										Domain_Title = expMember.Qname.Name,
										Domain_Label = expMember.Qname.Name,
										Href = GetConverterHref(memberConcept.href),
										Initial_Domain_Href = memberConcept.href};

										parDom.ChildDomains = new List<HycDomain>();

										dim.Domains.Add(parDom);
									}
								}
							}
						}
						
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the axis already has a typed domain reference, so repeated calls keep
		/// the first value.
		/// </summary>
		private void SetTypedDomainRef(DefinitionLinkBO definitionForTable, HycDimension dim)
		{
			if (string.IsNullOrEmpty(dim.TypedDomainRef))
			{
				string dimLab = "";
				ElementBO dim_el = GetElement(dim.Href, ref dimLab, false);
				if (dim_el != null)
				{
					string typedDimNamespace = "";
					// An axis element with no typed domain reference is treated as an axis with no
					// domain: it is logged and stops the build.
					if (string.IsNullOrEmpty(dim_el.TypedDomainRef))
					{
						XBRLConverter.Log.Logger.Log.Error($"Ошибка построения определения: ось {dim_el.Id} не имеет ни одного домена. Определение - {definitionForTable.ExtendedLinkRole}");
						throw new Exception("Ошибка построения определения");
					}
					// The '#' is removed before the reference is split into a name and a
					// namespace.
					dim.TypedDomainRef = GetNameWithoutFileScheme(dim_el.TypedDomainRef.Replace("#", ""), ref typedDimNamespace);
					dim.TypedDomainRefNmsp = typedDimNamespace;
				}
			}
		}

		/// <summary>
		/// When an axis has no domains of its own, it borrows them from the axis with the same
		/// label in its referenced hypercube.
		/// </summary>
		private static List<HycDomain> GetDomainsOfDimension(HycDimension dim)
		{
			List<HycDomain> dom = dim.Domains;
			if ((dom == null || dom.Count == 0)&&(dim.HyperCubeRef != null && dim.HyperCubeRef.Dimensions != null) && dim.HyperCubeRef.Dimensions.Count > 0)
			{
				HycDimension treeAxisInRef = dim.HyperCubeRef.Dimensions.FirstOrDefault(d => d.Dimension_Label == dim.Dimension_Label);
				if (treeAxisInRef != null)
					dom = treeAxisInRef.Domains;
			}
			return GetDomains(dom);
		}

		/// <summary>
		/// Flattens to leaf domains only, with parent domains dropped; A{B, C{D}} yields B, D.
		/// </summary>
		private static List<HycDomain> GetDomains(List<HycDomain> domains)
		{
			List<HycDomain> newDomains = new List<HycDomain>();
			if (domains == null) return newDomains;
			foreach (HycDomain d in domains)
			{
				if (d.ChildDomains == null || !d.ChildDomains.Any())
					newDomains.Add(d);
				else
				{
					newDomains.AddRange(GetDomains(d.ChildDomains));
				}
			}

			return newDomains;
		}

		/// <summary>
		/// Multiplies the leaf counts of all axes and caps the product at MaxCount; axes with 3 and
		/// 4 leaves give 12, and any axis with no counted leaves makes the result 0.
		/// </summary>
		public static long CountNumOfMemberLeafs(List<HycDimension> dimensions)
		{
			if (dimensions == null || dimensions.Count == 0) return 0;
			long num = 1;
			foreach (HycDimension dim in dimensions)
			{
				List<HycDomain> dom = GetDomainsOfDimension(dim);
				num = num * CountNumOfDomains(dom);
				if (num > MaxCount) return MaxCount;
			}
			return num;
		}

		/// <summary>
		/// A domain with children counts once plus all of its descendants; a leaf counts unless it
		/// is typed and not selected.
		/// </summary>
		private static int CountNumOfDomains(List<HycDomain> domains)
		{
			int count = 0;
			if (domains == null) return 0;
			foreach (HycDomain d in domains)
			{
				if (d.ChildDomains == null || d.ChildDomains.Count == 0)
				{
					if (!d.IsTyped) count++;
					else if (d.IsSelected) count++;
				}
				else count = count + CountNumOfDomains(d.ChildDomains) + 1;
			}
			return count;
		}

		/// <summary>
		/// A non-abstract node returns true at once; an abstract node drops children whose branches
		/// return false and reports true only if it is a placeholder or keeps a child.
		/// </summary>
		private bool HasNonAbstractChildren(TreeViewItem parentNode)
		{
			if (!parentNode.IsAbstract) return true;

			List<TreeViewItem> itemsToRemove = new List<TreeViewItem>();

			bool hasPotentiallyEmptyNotAbstractNode = false;

			foreach(TreeViewItem child in parentNode.Children)
            {
				if (!child.IsAbstract || child.IsEmptyTemporaryItem)
					hasPotentiallyEmptyNotAbstractNode = true;
				if (!HasNonAbstractChildren(child))
					itemsToRemove.Add(child);
                else
				{
					// т.е. in HasNonAbstractChildren(child) child become not abstract node
					hasPotentiallyEmptyNotAbstractNode = true;
				}
			}

			// Removal happens after the loop because the children collection cannot change while
			// it is being enumerated.
			if(itemsToRemove.Count > 0)
            {
				foreach (TreeViewItem itemToRemove in itemsToRemove)
					parentNode.Children.Remove(itemToRemove);
			}

			if (parentNode.IsEmptyTemporaryItem || hasPotentiallyEmptyNotAbstractNode)
				return true;
			else
				return false;
		}
	}
}
