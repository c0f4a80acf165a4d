/*
 * Builds an editable selection model over a hypercube's dimensions and turns that selection back
 * into filtered dimensions and saved filters. BuildByDefinition creates one Axis per dimension. It
 * fills each axis with members from the dimension's own domains or, when there are none, from the
 * same-labelled dimension of the referenced hypercube, and drops members that the definition link
 * marks as unusable. A member's starting selection comes from the document's custom filter for
 * that axis, then from the default filter, and otherwise is true. GetHyperCubeFilter and
 * GetDimension rebuild dimensions that hold only the selected domains, while SaveCustomFilter and
 * SaveAxisMembersAsDefault send selection states back to the filter service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Practices.ServiceLocation;
using System.Threading;
using System.Xml.Serialization;
using TaxonomyReader;
using XBRLConverter.Services;
using XBRLConverter.Xbrl_Handle;

using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model
{
    public class HyperCubeFilter
    {
        /// <summary>
        /// Set by BuildByDefinition to the definition role followed directly by the hypercube href,
        /// with no separator between them.
        /// </summary>
        public string HyperCubeId { get; set; }       


        /// <summary>
        /// Supplies element and label lookups, the leaf count and the data-dependent checks; it is
        /// assigned only in the constructor.
        /// </summary>
        private readonly TreeViewTaxonomyBuilder Builder;

        /// <summary>
        /// Default filter keyed by axis Id; consulted only when the custom filter has no entry for
        /// that axis.
        /// </summary>
        private SerializableDictionary<string, List<DomainInfo>> sourceFilter;

        /// <summary>
        /// Per-document axis filters, which take priority over sourceFilter; it is an empty list
        /// when the document has none, so Find never runs on null.
        /// </summary>
        private List<AxisFilter> customFilter;

        /// <summary>
        /// Passed to the builder by the data-dependent checks and by SetFilterByData.
        /// </summary>
        private HyperCubeBO _hyperCube;

        /// <summary>
        /// Key under which SaveCustomFilter stores this document's selection.
        /// </summary>
        private string _documentId;

        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();

        /// <summary>
        /// The instance is resolved as IFilterServicePrDef but used through IFilterService. Field
        /// initializers run before the constructor body, so _filter is already set when the
        /// constructor reads it.
        /// </summary>
        protected IFilterService _filter = ServiceLocator.Current.GetInstance<IFilterServicePrDef>();

        /// <summary>
        /// Chained by the public constructor so Axises is never null.
        /// </summary>
        private HyperCubeFilter()
        {
            Axises = new ObservableCollection<Axis>();
        }


        public HyperCubeFilter(TreeViewTaxonomyBuilder builder, string documentId, HyperCubeBO hyperCubeAll)
            : this()
        {
            Builder = builder;            
            // The default filter dictionary is shared with the service, not copied.
            sourceFilter = _filter.DefaultFilter;
            _documentId = documentId;
            _hyperCube = hyperCubeAll;
            List<AxisFilter> cf;
            // Without a custom filter for this document an empty list is used, so every axis falls
            // back to the default filter.
            if (_filter.CustomFilter.TryGetValue(documentId, out cf))
            {
                customFilter = cf;
            }
            else
            {
                customFilter = new List<AxisFilter>();
            }

        }





        /// <summary>
        /// Read from the builder on every access.
        /// </summary>
        public int MaxLeafs
        {
            get
            {
            return Builder.MaxCountOfLeafs;
            }
        }


        public ObservableCollection<Axis> Axises { get; set; }



        /// <summary>
        /// Collects the Ids of concepts that are targets of arcs marked not usable in the
        /// definition link of the given role. Callers here only test the keys, and every value is
        /// false. A concept reached by two such arcs is recorded once.
        /// </summary>
        public static Dictionary<string, bool> GetUnusableMembers(string definitionExtendedLinkRole, IDataService dataService)
        {
            var result = new Dictionary<string, bool>();

                // Takes the first link for the role whose underlying link is a definitionLink;
                // other link kinds under the same role are ignored.
                var primary = dataService.TaxonomyInfo.Taxonomy.GetTaxonomyLinkByRole(definitionExtendedLinkRole).Where(p => p.link is XBRLConverter.XML.www_xbrl_org_2003_linkbase.definitionLink).FirstOrDefault();

                foreach (var children in primary.Children)
                {
                    // Only DefinitionArc children are considered; any other child type is skipped.
                    var tmp = children as DefinitionArc;
                    if (tmp == null)
                        continue;

                    if (!tmp.usable)
                    {
                        // The arc target is resolved by its label within this link and only the
                        // first match is used; targets that are not a Concept are not recorded.
                        var toElement = dataService.TaxonomyInfo.Taxonomy.GetElementByLabel(primary, tmp.to).FirstOrDefault();
                        if (toElement != null)
                        {
                            var topElement = toElement as Concept;
                            if (topElement != null)
                                result[topElement.Id] = false;

                        }


                    }

                }


            return result;

        }


        /// <summary>
        /// Returns null when hyperCubeAll is null, and also when cancellation is seen between
        /// dimensions or domains, so a partly built filter is never returned.
        /// </summary>
        public static HyperCubeFilter BuildByDefinition(HyperCubeBO hyperCubeAll, TreeViewTaxonomyBuilder builder, string documentId, CancellationToken token, string definitionExtendedLinkRole, IDataService dataService)
        {
            HyperCubeFilter hyperCubeFilter = null;
            if (hyperCubeAll != null)
            {
                
                // The unusable set for the hypercube's own role is the default for every
                // dimension.
                var unusableMembers = GetUnusableMembers(definitionExtendedLinkRole, dataService);                


                hyperCubeFilter = new HyperCubeFilter(builder, documentId, hyperCubeAll) { HyperCubeId = definitionExtendedLinkRole + hyperCubeAll.Hypercube_Href };
                foreach (var dimension in hyperCubeAll.Dimensions)
                {
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }


                    var unusableMembersForDimension = unusableMembers;

                    // A dimension with its own target role uses that role's unusable set instead;
                    // the two sets are not merged.
                    if (!String.IsNullOrEmpty(dimension.TargetRoleRef)) {
                        unusableMembersForDimension = GetUnusableMembers(dimension.TargetRoleRef, dataService);                                              
                    }


                    string dimensionLabel = "";
                    ElementBO dimensionElement = null;
                	// With no resolved element, the builder looks the dimension up by href and
                	// fills the label through the ref argument; otherwise only the label is
                	// fetched.
                	if (dimension.Element == null)
				        dimensionElement = hyperCubeFilter.Builder.GetElement(dimension.Href, ref dimensionLabel, true, "", "");
			        else
				    {
					    dimensionElement = dimension.Element;
					    dimensionLabel = hyperCubeFilter.Builder.GetLabel(dimension.Href, "", dimension.XSD_OfElement);
				    }

                    
                    // When the builder gives no label, the dimension's own Dimension_Label is
                    // used.
                    Axis axis = new Axis(dimension) { Id = dimensionElement.Id, Name = dimensionElement.Name, Label = String.IsNullOrEmpty(dimensionLabel) ? dimension.Dimension_Label : dimensionLabel, IsTyped = dimension.IsTyped };
                    
                    
                    // The axis is added before its members, and members are then appended to
                    // axis.Members.
                    hyperCubeFilter.Axises.Add(axis);

                    List<DomainInfo> axisFilter = null;

                    // The custom filter is checked first, then the default filter. If neither has
                    // the axis, axisFilter stays null and every member starts selected.
                    var fro = hyperCubeFilter.customFilter.Find(f => f.Id == axis.Id);
                    if (fro != null)
                        axisFilter = fro.Members;
                    else
                    {
                        List<DomainInfo> af;
                        if (hyperCubeFilter.sourceFilter.TryGetValue(axis.Id, out af))
                            axisFilter = af;
                    }

                    // A dimension without its own domains borrows them from the referenced
                    // hypercube. If HyperCubeRef is null, the axis is left with no members.
                    if (dimension.Domains == null || dimension.Domains.Count == 0)
                    {
                        if (dimension.HyperCubeRef != null)
                        {
                            foreach (var dimensionsAll in dimension.HyperCubeRef.Dimensions)
                            {							    
                                // Dimensions are matched by Dimension_Label, not by href, so every
                                // same-labelled dimension in the referenced hypercube contributes
                                // its domains.
                                if (dimensionsAll.Dimension_Label == axis.Dimension.Dimension_Label)
                                {			
                                    foreach (var domain in dimensionsAll.Domains)
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            return null;
                                        }

                                        string labelOfDomain = "";

                                        var domainTaxonomy = hyperCubeFilter.Builder.GetElement(domain.Href, ref labelOfDomain, true, "", domain.Initial_Domain_Href);
                                    
                                        AxisMember member;

                                        // An unresolved domain uses DisplayName as its Id and as
                                        // its fallback label; a resolved one takes the element Id
                                        // and falls back to Domain_Label.
                                        if (domainTaxonomy == null)
                                        {
                                            member = new AxisMember(axis, domain) { Id = domain.DisplayName, Label = String.IsNullOrEmpty(labelOfDomain) ? domain.DisplayName : labelOfDomain, ParentMember = null };
                                        }
                                        else
                                        {                                                   
                                            member = new AxisMember(axis, domain) { Id = domainTaxonomy.Id, Label = String.IsNullOrEmpty(labelOfDomain) ? domain.Domain_Label : labelOfDomain, ParentMember = null };
                                        }
                                                                           
                                        if (axisFilter != null)
                                        {
                                            // GetSelected returns the stored state, or true for a
                                            // member the filter does not mention.
                                            member.IsSelected = GetSelected(member.Id, axisFilter);
                                        
                                            // An unusable member is left out, but its child
                                            // domains are still processed below, so its
                                            // descendants can still appear.
                                            if (!unusableMembersForDimension.ContainsKey(member.Id)) 
                                                axis.Members.Add(member);

                                            // AddAxisMembers returns the whole subtree as one flat
                                            // list in parent-before-child order, and those members
                                            // are appended directly to axis.Members.
                                            if (domain.ChildDomains.Any())
                                                hyperCubeFilter.AddAxisMembers(axis, domain.ChildDomains, unusableMembersForDimension, axisFilter).ForEach(p =>
                                                {
                                                    axis.Members.Add(p);
                                                });
                                        }
                                        else
                                        {
                                            // With no filter, the member and all of its
                                            // descendants start selected, because AddAxisMembers
                                            // also receives no filter.
                                            member.IsSelected = true;

                                            if (!unusableMembersForDimension.ContainsKey(member.Id)) 
                                                axis.Members.Add(member);

                                            if (domain.ChildDomains.Any())
                                                hyperCubeFilter.AddAxisMembers(axis, domain.ChildDomains, unusableMembersForDimension).ForEach(p =>
                                                {
                                                    axis.Members.Add(p);
                                                });
                                        }
                                    }//from domain
                                }//if dimension
                            }//from dimensions
                        }//if hypercube
                    }
                    else
                    {
                        // A typed dimension gets one member per domain, with both Id and Label set
                        // to DisplayName. Typed members get no element lookup, no unusable check
                        // and no child expansion.
                        if (dimension.IsTyped)
                        {
                            int count = dimension.Domains.Count;
                            HycDomain dom = null;

                            for (int i = 0; i < count; i++)
                            {
                                dom = dimension.Domains[i];
                                if (token.IsCancellationRequested)
                                {
                                    return null;
                                }
                                AxisMember member = new AxisMember(axis, dom) { Id = dom.DisplayName, Label = dom.DisplayName };

                                if (axisFilter != null)
                                    member.IsSelected = GetSelected(member.Id, axisFilter);
                                else
                                    member.IsSelected = true;

                                axis.Members.Add(member);
                            }
                        }
                        else
                        {
                            foreach (var domain in dimension.Domains)
                            {
                                if (token.IsCancellationRequested)
                                {
                                    return null;
                                }
                            
                                string labelOfDomain = "";

                                var domainTaxonomy = hyperCubeFilter.Builder.GetElement(domain.Href, ref labelOfDomain, true, "", domain.Initial_Domain_Href);

                                // Unlike the borrowed-domain branch, an unresolved domain here
                                // falls back to Domain_Label for its label, not DisplayName.
                                AxisMember member = new AxisMember(axis, domain) { Id = domainTaxonomy != null ? domainTaxonomy.Id : domain.DisplayName, Label = String.IsNullOrEmpty(labelOfDomain) ? domain.Domain_Label : labelOfDomain };
                                                            
                                if (axisFilter != null)
                                {
                                    // An unresolved domain starts selected whatever the filter
                                    // says; a resolved one is looked up by its element Id.
                                    if (domainTaxonomy == null)
                                        member.IsSelected = true;
                                    else
                                        member.IsSelected = GetSelected(domainTaxonomy.Id, axisFilter);

                                    if (!unusableMembersForDimension.ContainsKey(member.Id)) 
                                        axis.Members.Add(member);

                                    if (domain.ChildDomains.Any())
                                        hyperCubeFilter.AddAxisMembers(axis, domain.ChildDomains, unusableMembersForDimension, axisFilter).ForEach(p =>
                                        {
                                            axis.Members.Add(p);
                                        });
                                }
                                else
                                {
                                    member.IsSelected = true;

                                    if (!unusableMembersForDimension.ContainsKey(member.Id)) 
                                        axis.Members.Add(member);

                                    if (domain.ChildDomains.Any())
                                        hyperCubeFilter.AddAxisMembers(axis, domain.ChildDomains, unusableMembersForDimension).ForEach(p =>
                                        {
                                            axis.Members.Add(p);
                                        });
                                }
                            }
                        }
                    }
                }
            }

            return hyperCubeFilter;
        }

        
        
        /// <summary>
        /// Copies the axis's dimension without domains, then adds back only the selected members,
        /// starting with no parent domain so selected top members become root domains.
        /// </summary>
        public HycDimension GetDimension(Axis axis)
        {

            HycDimension dimension = axis.CopyDimensionWithoutDomains(axis.Dimension);

            foreach (AxisMember dom in axis.Members)
                AddSelectedDomains(dimension, dom, null);

            return dimension;
        }


        /// <summary>
        /// Builds one filtered dimension per axis. Axes whose source dimension has null Domains are
        /// skipped, while an empty Domains list is kept.
        /// </summary>
        public List<HycDimension> GetHyperCubeFilter()
        {
            List<HycDimension> axises = new List<HycDimension>();

            foreach (var axis in Axises)
            {
                HycDimension dimension = axis.CopyDimensionWithoutDomains(axis.Dimension);
                if (axis.Dimension.Domains == null)
                {
                    continue;
                }

                foreach (AxisMember dom in axis.Members)
                    AddSelectedDomains(dimension, dom, null);

                axises.Add(dimension);
            }

            return axises;
        }


        /// <summary>
        /// Saves one axis's member states as a default filter change, recording every member,
        /// selected or not, including nested ones. Member Ids must be unique within the axis, since
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        public void SaveAxisMembersAsDefault(Axis axis)
        {
            var axisFilter = GetAxisFilter(axis);

            var newDefaultFilter = new Dictionary<string, Dictionary<string, bool>>();

            var dict = new Dictionary<string, bool>();

            foreach (var member in axisFilter.Members)
            {
                dict.Add(member.Id, member.IsSelected);
            }

            newDefaultFilter.Add(axisFilter.Id, dict);

            _filter.SetDefaultFilterChanges(newDefaultFilter);
        }


        /// <summary>
        /// Passes the stored hypercube to the builder along with the caller's dimension and
        /// members.
        /// </summary>
        internal bool OtherDefinitionsHaveThisAxisAndWillBeEmptyAfterFiltering(HycDimension dimension, ObservableCollection<AxisMember> members)
        {
            return Builder.OtherDefinitionsHaveThisAxisAndWillBeEmptyAfterFiltering(_hyperCube, dimension, members);
        }

        /// <summary>
        /// Records each member and, depth-first, each nested member with its current selection. The
        /// result is the full state of the axis, not only the unselected members.
        /// </summary>
        public AxisFilter GetAxisFilter(Axis axis)
        {
            List<DomainInfo> list = new List<DomainInfo>();

            foreach (AxisMember dom in axis.Members)
                AddNotSelectedMembers(dom, list);

            return new AxisFilter() { Id = axis.Id, Members = list };
        }

        /// <summary>
        /// True only when the default filter has an entry for the axis; the custom filter is not
        /// consulted.
        /// </summary>
        public bool CheckDefaultFilterForAxis(Axis axis)
        {
            if (sourceFilter.ContainsKey(axis.Id))
                return true;

            return false;
        }

        /// <summary>
        /// The builder receives the member's axis dimension, the member Id and the stored
        /// hypercube.
        /// </summary>
        public bool CheckExistFactsOfTypedMember(AxisMember checkMember)
        {
            var axis = checkMember.GetAxis();

            return Builder.ExistFactsOfRemoveTypedMember(axis.Dimension, checkMember.Id, _hyperCube);
        }

        public void SetFilterByData()
        {
            Builder.SetFilterByData(Axises, _hyperCube);
        }

        /// <summary>
        /// Stores each axis's direct members with their selection under the axis Id; nested Members
        /// of a member are not walked here. A repeated axis Id or member Id makes Dictionary.Add
        /// throw.
        /// </summary>
        public void SaveCustomFilter()
        {
            var newCustomFilter = new Dictionary<string, Dictionary<string, bool>>();

            foreach (var axis in Axises)
            {
                var dict = new Dictionary<string, bool>();

                newCustomFilter.Add(axis.Id, dict);

                foreach (var member in axis.Members)
                {
                    dict.Add(member.Id, member.IsSelected);
                }           
            }


            _filter.ApplyCustomFilterChanges(_documentId, newCustomFilter);
        }



        #region private methods

        /// <summary>
        /// Recursive and depth-first, adding each domain before its children. Unusable members are
        /// omitted, but their children are still visited. With no filter, every member is selected.
        /// </summary>
        List<AxisMember> AddAxisMembers(Axis source, List<HycDomain> DomainList, Dictionary<string, bool> unusableMembers, List<DomainInfo> axisFilter = null)
        {
            List<AxisMember> resultList = new List<AxisMember>();

            foreach (var domain in DomainList)
            {
                string label = string.Empty;
                var domainTaxonomy = Builder.GetElement(domain.Href, ref label, true, "", domain.Initial_Domain_Href);
                
                var member = new AxisMember(source, domain) { Id = domainTaxonomy != null ? domainTaxonomy.Id : domain.DisplayName, Label = String.IsNullOrEmpty(label) ? domain.Domain_Label : label, ParentMember = null };                                
                
                if (axisFilter != null)
                    member.IsSelected = GetSelected(member.Id, axisFilter);
                else
                    member.IsSelected = true;

                if (!unusableMembers.ContainsKey(member.Id))
                    resultList.Add(member);

                if (domain.ChildDomains.Any())
                    resultList.AddRange(AddAxisMembers(source, domain.ChildDomains, unusableMembers, axisFilter));
            }


            return resultList;
        }      

        /// <summary>
        /// Returns true unless the filter holds an entry with the same Id, and only the first match
        /// counts. For example, with a filter of [{A, false}], "A" gives false and "B" gives true.
        /// </summary>
        static bool GetSelected(string memberId, List<DomainInfo> axisFilter)
        {
            bool newValue = true;

            if (axisFilter != null)
            {
                DomainInfo domain = axisFilter.Find(d => d.Id == memberId);
                if (domain != null)
                    newValue = domain.IsSelected;
                else
                    newValue = true;
            }

            return newValue;
        }


        /// <summary>
        /// A selected member becomes a domain under parentDomain, or at the dimension's top level,
        /// and its children attach beneath it. An unselected member is dropped, but its children
        /// are re-parented to the nearest selected ancestor. For example, A selected, B unselected
        /// and C selected under B gives C as a direct child of A.
        /// </summary>
        void AddSelectedDomains(HycDimension dimension, AxisMember member, HycDomain parentDomain)
        {
            HycDomain domain = null;
            if (member.IsSelected)
            {
                // A typed member yields a bare domain named by its label; an explicit member
                // copies its source domain and takes Domain_Label as the display name.
                if (member.IsTyped)
                {
                    domain = new HycDomain() { DisplayName = member.Label };
                }
                else
                {
                    domain = AxisMember.CopyHycDomain(member.Domain);
                    domain.DisplayName = member.Domain.Domain_Label;
                }

                domain.IsSelected = member.IsSelected;
                domain.IsTyped = member.IsTyped;

                if (parentDomain != null)
                {
                    // ChildDomains is created on first use, so a domain with no selected children
                    // may keep a null list.
                    if (parentDomain.ChildDomains == null)
                        parentDomain.ChildDomains = new List<HycDomain>();

                    parentDomain.ChildDomains.Add(domain);
                }
                else
                    dimension.Domains.Add(domain);

                foreach (AxisMember dom in member.Members)
                    AddSelectedDomains(dimension, dom, domain);
            }
            else
            {
                foreach (AxisMember dom in member.Members)
                    AddSelectedDomains(dimension, dom, parentDomain);
            }
        }

        
        /// <summary>
        /// Adds every member, whatever its selection, followed by all of its nested members in
        /// depth-first order.
        /// </summary>
        void AddNotSelectedMembers(AxisMember member, List<DomainInfo> list)
        {
            list.Add(new DomainInfo() { Id = member.Id, IsSelected = member.IsSelected });

            foreach (AxisMember dom in member.Members)
                AddNotSelectedMembers(dom, list);
        }


		/// <summary>
		/// For each typed axis, syncs members with the dimension of hcAll that has the same Href.
		/// It adds a member for each domain whose DisplayName matches no member label, then removes
		/// members whose label matches no domain.
		/// </summary>
		internal void RefreshTypedAxises(HyperCubeBO hcAll)
		{			
			foreach (var axis in Axises)
			{
				if (axis.IsTyped)
				{				
					List<DomainInfo> axisFilter = null;

					// Uses the same priority as BuildByDefinition: the custom filter first, then
					// the default filter, else every new member is selected.
					var fro = customFilter.Find(f => f.Id == axis.Id);
					if (fro != null)
						axisFilter = fro.Members;
					else
					{
						List<DomainInfo> af;
						if (sourceFilter.TryGetValue(axis.Id, out af))
							axisFilter = af;
					}

					var dimensionData = hcAll.Dimensions.FirstOrDefault(d => d.Href == axis.Dimension.Href);

					//Синхронизация доменов типизированного набора из таксономии и листа
					foreach (var dom in dimensionData.Domains)
					{
						if (axis.Members.FirstOrDefault((m) => m.Label == dom.DisplayName) == null)
						{   
							AxisMember member = new AxisMember(axis, dom) { Id = dom.DisplayName, Label = dom.DisplayName };

							if (axisFilter != null)
								member.IsSelected = GetSelected(member.Id, axisFilter);
							else
								member.IsSelected = true;

							axis.Members.Add(member);
						}
					}

					// Removals are collected first, because removing from axis.Members while
					// enumerating it would make the enumerator throw.
					List<AxisMember> removeElements = new List<AxisMember>();
					foreach (var mem in axis.Members)
					{																		
						if (dimensionData.Domains.FirstOrDefault(d => d.DisplayName == mem.Label) == null)
							removeElements.Add(mem);
					}


					foreach (var removeElement in removeElements)
						axis.Members.Remove(removeElement);
				}
			}
		}

		#endregion
	}

}
