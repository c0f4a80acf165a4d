/*
 * Builds an in-memory model of a DTS's XBRL Dimensions and answers membership queries against it.
 * The constructor first collects hypercube and dimension concepts by substitution group. It then
 * reads every definitionLink network graph and turns its has-hypercube, hypercube-dimension,
 * dimension-domain, domain-member and dimension-default arcs into relationship objects, filed
 * under the role their graph carries. Next, starting at each has-hypercube arc, it chains these
 * objects into one dimensional relationship set per role, and records primary items that reach
 * other concepts through domain-member arcs. The lookups by id rely on the earlier steps having
 * filled their lists, so the steps run in that order, and IsMemberAppliedForDim caches each answer
 * it computes per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using XbrlConverter.Assertion;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.XbrlDimension;

namespace XbrlConverter.Assertion.Taxonomy
{
    /// <summary>
    /// Holds the dimensional model of one DTS. All of it is built in the constructor, and the
    /// public collections have setters, so callers can replace any of them after construction.
    /// </summary>
    public class DTSDimension
    {
        /// <summary>
        /// Concepts in the hypercubeItem substitution group, wrapped as Hypercube objects.
        /// GetHypercubeById searches them linearly, and the first match wins.
        /// </summary>
        private List<Hypercube> hypercubes;
        /// <summary>
        /// Concepts in the dimensionItem substitution group, wrapped as Dimension objects.
        /// GetDimensionById searches them linearly, and the first match wins.
        /// </summary>
        private List<Dimension> dimensions;
        /// <summary>
        /// Cache used by IsMemberAppliedForDim. It maps the dimension string as passed, then the
        /// member string as passed, to the computed answer, and it keeps both true and false
        /// answers.
        /// </summary>
        private Dictionary<String, Dictionary<string, Boolean>> dimensionToMemberAppliedDict = new Dictionary<String, Dictionary<string, Boolean>>();

        /// <summary>
        /// These relationship maps are keyed by the role taken from Item2 of the network graph
        /// tuple. Each key holds a list, so one role can carry many arcs.
        /// </summary>
        private DictionaryMap<HasHypercube> hasHypercubes;
        private DictionaryMap<HypercubeDimension> hypercubeDimensions;
        private DictionaryMap<DimensionDomain> dimensionDomains;
        private DictionaryMap<DimensionDefault> dimensionDefaults;
        private DictionaryMap<DomainMember> domainMembers;
        /// <summary>
        /// Holds one entry per domain-member network graph, grouping that graph with all of its
        /// DomainMember objects.
        /// </summary>
        private DictionaryMap<DomainMemberBaseSet> domainMemberBaseSets;

        /// <summary>
        /// Filled by DiscoveryPrimaryItemsInherited. Each entry links a has-hypercube primary item
        /// to the concepts below it through domain-member arcs, together with the role it was found
        /// in.
        /// </summary>
        private List<Inheritance> inheritances;
        /// <summary>
        /// Assigned in BuildDimensionalRelationshipSets rather than with the other collections in
        /// the constructor.
        /// </summary>
        private List<DimensionalRelationshipSet> dimensionalRelationshipSets;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public List<Hypercube> Hypercubes { get => hypercubes; set => hypercubes = value; }
        public List<Dimension> Dimensions { get => dimensions; set => dimensions = value; }
        public DictionaryMap<HasHypercube> HasHypercubes { get => hasHypercubes; set => hasHypercubes = value; }
        public DictionaryMap<HypercubeDimension> HypercubeDimensions { get => hypercubeDimensions; set => hypercubeDimensions = value; }
        public DictionaryMap<DimensionDomain> DimensionDomains { get => dimensionDomains; set => dimensionDomains = value; }
        public DictionaryMap<DimensionDefault> DimensionDefaults { get => dimensionDefaults; set => dimensionDefaults = value; }
        public DictionaryMap<DomainMember> DomainMembers { get => domainMembers; set => domainMembers = value; }
        public DictionaryMap<DomainMemberBaseSet> DomainMemberBaseSets { get => domainMemberBaseSets; set => domainMemberBaseSets = value; }
        public List<Inheritance> Inheritances { get => inheritances; set => inheritances = value; }
        public List<DimensionalRelationshipSet> DimensionalRelationshipSets { get => dimensionalRelationshipSets; set => dimensionalRelationshipSets = value; }

        public DTSDimension(DTS dts)
        {
            // Reports progress through the shared Controller instance before any work starts.
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Building DTSDimension..."));
            try
            {
                hypercubes = new List<Hypercube>();
                dimensions = new List<Dimension>();
                hasHypercubes = new DictionaryMap<HasHypercube>();
                hypercubeDimensions = new DictionaryMap<HypercubeDimension>();
                dimensionDomains = new DictionaryMap<DimensionDomain>();
                dimensionDefaults = new DictionaryMap<DimensionDefault>();
                domainMembers = new DictionaryMap<DomainMember>();
                domainMemberBaseSets = new DictionaryMap<DomainMemberBaseSet>();
                Inheritances = new List<Inheritance>();
                // Must run first, because the discovery step finds hypercubes and dimensions by
                // searching the lists this fills. An arc whose ends are not found there gets no
                // hypercube or dimension.
                BuildDimensionalTaxonomy(dts);
                // Must finish before the next call, which walks the completed maps across all
                // roles.
                DiscoveryDimensionalRelationshipSets(dts);
                BuildDimensionalRelationshipSets(dts);
            }
            finally
            {
                dts = null;
            }
        }

        /// <summary>
        /// Scans every concept once. A concept in neither substitution group is ignored, and the
        /// order of both lists follows dts.Concepts.
        /// </summary>
        private void BuildDimensionalTaxonomy(DTS dts)
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Building Dimensional Taxonomy..."));

            foreach (var concept in dts.Concepts)
            {
                if (concept.SubstitutionGroup == Concept.EnumSubstitutionGroup.hypercubeItem)
                {
                    hypercubes.Add(new Hypercube(concept));
                }
                else if (concept.SubstitutionGroup == Concept.EnumSubstitutionGroup.dimensionItem)
                {
                    dimensions.Add(new Dimension(concept));
                }
            }
        }

        private void DiscoveryDimensionalRelationshipSets(DTS dts)
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Building Dimensional Relationship Sets..."));

            foreach (var networkGraph in dts.NetworkGraphs)
            {
                // Only definition links are read, and Item4 of the tuple is passed on as the
                // arcrole. Each Discovery method does nothing unless that arcrole matches its own,
                // and the six arcroles are distinct, so at most one of the five methods does work
                // for a given graph.
                if (networkGraph.TupleNG.Item1.Equals("definitionLink"))
                {
                    DiscoveryHasHypercubeArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryHypercubeDimensionArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryDimensionDomainArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryDomainMemberArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                    DiscoveryDimensionDefaultArcs(dts, networkGraph, networkGraph.TupleNG.Item4);
                }
            }
        }

        /// <summary>
        /// Handles both the all and notAll arcroles. Every relationship of the graph becomes one
        /// HasHypercube, and the graph's arcrole is passed to its constructor.
        /// </summary>
        private void DiscoveryHasHypercubeArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/all") || arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/notAll"))
            {
                foreach (var relationship in networkGraph.NetworkRelationships)
                {
                    HasHypercube hasHypercube = new HasHypercube(networkGraph.TupleNG.Item4);
                    // The arc's to end is resolved through its own extended link. The locator's
                    // href resource id is then compared with concept ids.
                    Locator locator = relationship.ExtendedLinkParent.GetLocator(relationship.ToId);
                    Hypercube hypercube = this.GetHypercubeById(locator.HrefResourceId);
                    if (hypercube != null)
                    {
                        hasHypercube.Hypercube = hypercube;
                        hasHypercube.SourceRole = networkGraph.TupleNG.Item2;
                        hasHypercube.TargetRole = relationship.TargetRole;
                        // The effective role is the target role's absolute URI when the arc names
                        // one, otherwise the graph's role. For example, an arc in role R with
                        // targetRole T gets T, and the same arc without a targetRole gets R.
                        hasHypercube.EffectiveRole = (relationship.TargetRole == null ? hasHypercube.SourceRole : hasHypercube.TargetRole.AbsoluteUri);
                        hasHypercube.ArcCR = relationship;
                        hasHypercube.ContextElement = relationship.ContextElement;
                        // A missing attribute, or any text other than true or false in any case,
                        // leaves the flag false. The same holds for closed below.
                        Boolean.TryParse((relationship.Summable == null ? "false" : relationship.Summable), out bool itemSummable);
                        hasHypercube.Summable = itemSummable;
                        Boolean.TryParse((relationship.Closed == null ? "false" : relationship.Closed), out bool itemClosed);
                        hasHypercube.Closed = itemClosed;

                        // The from end is the primary item. Its concept is looked up among all DTS
                        // concepts, not in the hypercube list.
                        Locator locatorPO = relationship.ExtendedLinkParent.GetLocator(relationship.FromId);
                        hasHypercube.PrimaryItem = dts.GetConceptByID(locatorPO.HrefResourceId);
                        hasHypercube.LocatorPrimaryItem = locatorPO;
                    }
                    // The object is added under the graph's role even when no hypercube matched
                    // the to end. In that case only the arcrole passed to its constructor is set.
                    this.hasHypercubes.Add(networkGraph.TupleNG.Item2, hasHypercube);
                }
            }
        }

        /// <summary>
        /// Every relationship becomes one HypercubeDimension, but its fields are filled only when
        /// the from end is a known hypercube. The dimension is set only when the to end is also a
        /// known dimension.
        /// </summary>
        private void DiscoveryHypercubeDimensionArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            // Discovery Hypercube-dimension relationships 
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/hypercube-dimension"))
            {
                foreach (var relationship in networkGraph.NetworkRelationships)
                {
                    HypercubeDimension hypercubeDimension = new HypercubeDimension();
                    Locator locatorHypercube = relationship.ExtendedLinkParent.GetLocator(relationship.FromId);
                    Hypercube hypercube = this.GetHypercubeById(locatorHypercube.HrefResourceId);
                    HasHypercube hasHypercube = this.GetHasHypercubeById(locatorHypercube.HrefResourceId);
                    if (hypercube != null)
                    {
                        hypercubeDimension.Hypercube = hypercube;
                        hypercubeDimension.SourceRole = networkGraph.TupleNG.Item2;
                        hypercubeDimension.TargetRole = relationship.TargetRole;
                        hypercubeDimension.EffectiveRole = (relationship.TargetRole == null ? hypercubeDimension.SourceRole : hypercubeDimension.TargetRole.AbsoluteUri);
                        hypercubeDimension.ArcCR = relationship;
                        Boolean.TryParse((relationship.Summable == null ? "false" : relationship.Summable), out bool itemSummable);
                        hypercubeDimension.Summable = itemSummable;

                        Locator locatorDimension = relationship.ExtendedLinkParent.GetLocator(relationship.ToId);
                        Dimension dimension = this.GetDimensionById(locatorDimension.HrefResourceId);
                        if (dimension != null)
                        {
                            hypercubeDimension.Dimension = dimension;
                        }
                    }
                    // As with has-hypercube arcs, the object is added even when its hypercube was
                    // not found, so its fields stay unset.
                    this.hypercubeDimensions.Add(networkGraph.TupleNG.Item2, hypercubeDimension);
                }
            }
        }

        /// <summary>
        /// The from end must be a known dimension. The to end is looked up among all DTS concepts
        /// and wrapped as a Domain tied to that dimension.
        /// </summary>
        private void DiscoveryDimensionDomainArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            // Discovery Dimension-Domain relationships 
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/dimension-domain"))
            {
                foreach (var relationship in networkGraph.NetworkRelationships)
                {
                    var dimensionDomain = new DimensionDomain();
                    Locator locatorDimension = relationship.ExtendedLinkParent.GetLocator(relationship.FromId);
                    Dimension dimension = this.GetDimensionById(locatorDimension.HrefResourceId);
                    if (dimension != null)
                    {
                        dimensionDomain.Dimension = dimension;

                        Locator locatorDomain = relationship.ExtendedLinkParent.GetLocator(relationship.ToId);
                        Concept conceptDomain = dts.GetConceptByID(locatorDomain.HrefResourceId);
                        dimensionDomain.Domain = new Domain(conceptDomain, dimension);

                        dimensionDomain.SourceRole = networkGraph.TupleNG.Item2;
                        dimensionDomain.TargetRole = relationship.TargetRole;
                        dimensionDomain.EffectiveRole = (relationship.TargetRole == null ? dimensionDomain.SourceRole : dimensionDomain.TargetRole.AbsoluteUri);

                        dimensionDomain.ArcCR = relationship;
                        // A missing usable attribute is treated as true, and 1 or 0 as true or
                        // false. Any other text than true or false, in any case, throws
                        // FormatException and stops construction.
                        string usable = relationship.Usable == null ? "true" : relationship.Usable.Trim();
                        dimensionDomain.Usable = usable == "1" || (usable != "0" && Boolean.Parse(usable));
                    }
                    // The object is added under the graph's role even when the dimension was not
                    // found, so its fields stay unset.
                    this.dimensionDomains.Add(networkGraph.TupleNG.Item2, dimensionDomain);
                }
            }
        }

        /// <summary>
        /// Unlike the other discovery steps, neither end of the arc is checked against a list:
        /// every arc becomes a DomainMember built from the two concepts the DTS returns for its
        /// locators.
        /// </summary>
        private void DiscoveryDomainMemberArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            // Discovery Domain-member relationships 
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/domain-member"))
            {
                // One base set is made per domain-member graph, before the loop. It therefore ends
                // up holding every arc of that graph in order, and it is still added, empty, when
                // the graph has no relationships.
                var domainMemberBaseSet = new DomainMemberBaseSet();
                domainMemberBaseSet.NetworkGraph = networkGraph;
                foreach (var relationship in networkGraph.NetworkRelationships)
                {
                    Locator locatorDomain = relationship.ExtendedLinkParent.GetLocator(relationship.FromId);
                    Locator locatorMember = relationship.ExtendedLinkParent.GetLocator(relationship.ToId);
                    Concept conceptDomain = dts.GetConceptByID(locatorDomain.HrefResourceId);
                    Concept conceptItem = dts.GetConceptByID(locatorMember.HrefResourceId);
                    var domainMember = new DomainMember(conceptDomain, conceptItem);
                    domainMember.SourceRole = networkGraph.TupleNG.Item2;
                    domainMember.TargetRole = relationship.TargetRole;
                    domainMember.EffectiveRole = (relationship.TargetRole == null ? domainMember.SourceRole : domainMember.TargetRole.AbsoluteUri);

                    domainMember.ArcCR = relationship;
                    // A missing usable attribute gives true, and 1 gives true; other text that
                    // cannot be parsed gives false instead of throwing.
                    Boolean.TryParse(relationship.Usable == null ? "true" : relationship.Usable, out bool u);
                    domainMember.Usable = u || relationship.Usable?.Trim() == "1";

                    // Each DomainMember goes both into the role map and into the graph's base set.
                    this.domainMembers.Add(networkGraph.TupleNG.Item2, domainMember);
                    domainMemberBaseSet.DomainMembers.Add(domainMember);
                }
                this.domainMemberBaseSets.Add(networkGraph.TupleNG.Item2, domainMemberBaseSet);
            }
        }

        /// <summary>
        /// Unlike the other steps, this one uses the arc's own from and to locators instead of a
        /// lookup by id in the extended link.
        /// </summary>
        private void DiscoveryDimensionDefaultArcs(DTS dts, NetworkGraph networkGraph, string arcRoleType)
        {
            // Discovery Default Dimensions relationships 
            if (arcRoleType.Equals("http://xbrl.org/int/dim/arcrole/dimension-default"))
            {
                // One DimensionDefault is made and added per matching arc. Each Dimension also
                // receives its own default.
                foreach (var relationship in networkGraph.NetworkRelationships)
                {
                    Concept conceptDefault = dts.GetConceptByID(relationship.ToLocator.HrefResourceId);
                    Dimension dimension = this.GetDimensionById(relationship.FromLocator.HrefResourceId);
                    if (dimension != null)
                    {
                        var dimensionDefault = new DimensionDefault();
                        dimensionDefault.Dimension = dimension;
                        dimensionDefault.DefaultValue = conceptDefault;
                        dimensionDefault.SourceRole = networkGraph.TupleNG.Item2;
                        dimensionDefault.ArcCR = relationship;
                        // These assignments overwrite any default set by an earlier arc for the
                        // same dimension. So the last arc met, in graph and relationship order,
                        // wins on the Dimension itself, while every arc still keeps its own
                        // DimensionDefault entry.
                        dimension.DefaultConcept = conceptDefault;
                        dimension.DefaultDimensionArc = relationship;
                        dimension.DefaultDimensionRole = networkGraph.TupleNG.Item2;
                        this.dimensionDefaults.Add(networkGraph.TupleNG.Item2, dimensionDefault);
                    }
                }
            }
        }

        /// <summary>
        /// Makes one DimensionalRelationshipSet per role key of the has-hypercube map, with that
        /// role as its DRSRole. Each has-hypercube arc in the role gets one
        /// ConsecutiveRelationshipsSet.
        /// </summary>
        private void BuildDimensionalRelationshipSets(DTS dts)
        {
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Building DimensionalRelationshipSets2..."));
            this.dimensionalRelationshipSets = new List<DimensionalRelationshipSet>();
            foreach (var itemHasHypercube in hasHypercubes.Keys)

            {
                DimensionalRelationshipSet dimensionalRelationshipSet = new DimensionalRelationshipSet();
                dimensionalRelationshipSet.DRSRole = itemHasHypercube;
                foreach (HasHypercube hh in hasHypercubes[itemHasHypercube])
                {
                    ConsecutiveRelationshipsSet crs = new ConsecutiveRelationshipsSet();
                    crs.HasHypercube = hh;
                    dimensionalRelationshipSet.ArcRelationshipSet.Add(hh.ArcCR);

                    // The order of these four calls matters. The dimension-domain and default
                    // searches read the hypercube-dimension arcs this call puts in crs, and the
                    // domain-member search reads the dimension-domain arcs added by the next call.
                    // Every arc that matches is also added to the set's ArcRelationshipSet.
                    SearchConsecutiveRelationshipsHypercubeDimension(dimensionalRelationshipSet, hh, crs);
                    SearchConsecutiveRelationshipsDimensionDomain(dimensionalRelationshipSet, crs);
                    SearchConsecutiveRelationshipsDimensionDefault(dimensionalRelationshipSet, crs);
                    SearchConsecutiveRelationshipsDomainMember(dimensionalRelationshipSet, crs);

                    dimensionalRelationshipSet.ConsecutiveRelationshipsSets.Add(crs);
                }
                dimensionalRelationshipSets.Add(dimensionalRelationshipSet);
            }
            // Runs last because it reads the finished relationship sets.
            DiscoveryPrimaryItemsInherited();
        }

        /// <summary>
        /// For each relationship set, each distinct primary item is expanded through domain-member
        /// arcs in the set's role. An Inheritance is stored only when at least one descendant is
        /// found. For example, with a has-hypercube from P in role R and domain-member arcs P→A and
        /// A→B in R, the Inheritance for P lists A then B.
        /// </summary>
        private void DiscoveryPrimaryItemsInherited()
        {
            foreach (var d in this.DimensionalRelationshipSets)
            {
                foreach (var p in d.ConsecutiveRelationshipsSets.Select(p => p.HasHypercube.PrimaryItem).Distinct())
                {
                    var inheritance = new Inheritance();
                    inheritance.PrimaryItem = p;
                    var descendents = GetAllDescendents3(p, d.DRSRole);
                    if (descendents.Count > 0)
                    {
                        inheritance.SourceRole = d.DRSRole;
                        inheritance.PrimaryItemsInherited.AddRange(descendents);
                        inheritances.Add(inheritance);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively collects member concepts below member, starting in the list filed under
        /// sourceRole and matching concepts by id. When an arc has a target role, the search below
        /// its member continues in that role's list instead. A member already in the list being
        /// built is neither added nor descended again.
        /// </summary>
        private List<Concept> GetAllDescendents3(Concept member, string sourceRole)
        {
            List<Concept> members = new List<Concept>();
            foreach (var m in DomainMembers[sourceRole])
            {
                if (m.Domain.Id.Equals(member.Id) && !members.Contains(m.Member))
                {
                    members.Add(m.Member);
                    if (m.TargetRole != null)
                        members.AddRange(GetAllDescendents3(m.Member, m.TargetRole.AbsoluteUri));
                    else
                        members.AddRange(GetAllDescendents3(m.Member, sourceRole));
                }
            }
            return members;
        }

        /// <summary>
        /// Returns the domain-member arcs, from every role key, that end at concept and whose
        /// extended link role differs from sourceRole.
        /// </summary>
        private List<DomainMember> GetDomainMembersOut(Concept concept, string sourceRole)
        {
            List<DomainMember> members = new List<DomainMember>();
            foreach (var roleUri in DomainMembers.Keys)
            {
                foreach (var member in DomainMembers[roleUri])
                {
                    if (member.Member.Id.Equals(concept.Id) && !member.ArcCR.ExtendedLinkRole.Equals(sourceRole))
                    {
                        members.Add(member);
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Searches the document's extended links whose role equals roleBaseSet for locators
        /// pointing at id. The loop never stops early, so the last matching locator wins, and null
        /// means none matched.
        /// </summary>
        private Locator GetLocator(XbrlDocument document, string id, string roleBaseSet)
        {
            Locator result = null;
            var ld = document as LinkbaseDocument;
            foreach (var extLink in ld.ExtendedLinks)
            {
                if (extLink.ExtendedLinkRole.Equals(roleBaseSet))
                {
                    foreach (var l in extLink.Locators)
                    {
                        if (l.HrefResourceId.Equals(id))
                        {
                            result = l;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For every inherited concept, adds a new relationship set holding the first consecutive
        /// set of the inheriting primary item. The new set is named by the inherited concept's Name
        /// rather than by a role, and if that primary item has no consecutive set, the value added
        /// is null.
        /// </summary>
        private void BuildDRSInherited()
        {
            List<DimensionalRelationshipSet> drss = new List<DimensionalRelationshipSet>();
            foreach (var inheritance in this.Inheritances)
            {
                foreach (var primaryItem in inheritance.PrimaryItemsInherited)
                {
                    var crs = GetConsecutiveRelationshipsSet(inheritance.PrimaryItem);
                    var drs = new DimensionalRelationshipSet();
                    drs.ConsecutiveRelationshipsSets.Add(crs);
                    drs.DRSRole = primaryItem.Name;
                    drss.Add(drs);
                }
            }
            this.dimensionalRelationshipSets.AddRange(drss);
        }

        /// <summary>
        /// Returns the first consecutive set, in relationship set order, whose has-hypercube
        /// primary item has the same id as concept, or null when there is none.
        /// </summary>
        private ConsecutiveRelationshipsSet GetConsecutiveRelationshipsSet(Concept concept)
        {
            foreach (var drs in this.DimensionalRelationshipSets)
            {
                foreach (var crs in drs.ConsecutiveRelationshipsSets)
                {
                    if (concept.Id.Equals(crs.HasHypercube.PrimaryItem.Id))
                    {
                        return crs;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks member-to-domain arcs upward within the given list, adding each domain and then
        /// that domain's own ancestors. For arcs D→A and A→B, the ancestors of B are A then D.
        /// Nothing is de-duplicated, so a concept reached by two paths appears twice.
        /// </summary>
        private List<Concept> GetAllAncestors(Concept member, List<DomainMember> domainMemberList)
        {
            List<Concept> domains = new List<Concept>();
            foreach (var m in domainMemberList)
            {
                if (m.Member.Id.Equals(member.Id))
                {
                    domains.Add(m.Domain);
                    domains.AddRange(GetAllAncestors(m.Domain, domainMemberList));
                }
            }
            return domains;
        }

        /// <summary>
        /// Scans the hypercube-dimension arcs of every role and keeps those that start at the same
        /// hypercube concept. The arc's source role must equal the has-hypercube's target role when
        /// it has one, otherwise its source role. For example, a has-hypercube in role R with
        /// targetRole T only picks up hypercube-dimension arcs written in T.
        /// </summary>
        private void SearchConsecutiveRelationshipsHypercubeDimension(DimensionalRelationshipSet drs, HasHypercube hasHypercube, ConsecutiveRelationshipsSet crs)
        {
            foreach (var itemHypercubeDimension in this.HypercubeDimensions.Keys)
            {
                foreach (var hypercubeDimension in this.HypercubeDimensions[itemHypercubeDimension])
                {

                    if (hasHypercube.Hypercube.Concept.Id.Equals(hypercubeDimension.Hypercube.Concept.Id))
                    {
                        if ((hasHypercube.TargetRole == null ? hasHypercube.SourceRole.Equals(hypercubeDimension.SourceRole) :  hasHypercube.TargetRole.Equals(hypercubeDimension.SourceRole)))
                        {
                            crs.HypercubeDimensions.Add(hypercubeDimension);
                            drs.ArcRelationshipSet.Add(hypercubeDimension.ArcCR);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes each hypercube-dimension already in crs that has a dimension. It keeps the
        /// dimension-domain arcs of that dimension whose source role matches the
        /// hypercube-dimension's target role, or its source role when there is none. Each match
        /// adds both the arc and its domain concept to crs.
        /// </summary>
        private void SearchConsecutiveRelationshipsDimensionDomain(DimensionalRelationshipSet drs, ConsecutiveRelationshipsSet crs)
        {
            foreach (var hd in crs.HypercubeDimensions)
            {
                foreach (var itemDimensionDomain in this.dimensionDomains.Keys) // base set key (role)
                {
                    foreach (var dimensionDomain in this.dimensionDomains[itemDimensionDomain])
                    {
                        if (hd.Dimension != null && hd.Dimension.Concept.Id.Equals(dimensionDomain.Dimension.Concept.Id))
                        {
                            if ((hd.TargetRole == null ? hd.SourceRole.Equals(dimensionDomain.SourceRole) : hd.TargetRole.Equals(dimensionDomain.SourceRole)))
                            {
                                crs.DimensionDomains.Add(dimensionDomain);
                                crs.Members.Add(dimensionDomain.Domain.Concept);
                                drs.ArcRelationshipSet.Add(dimensionDomain.ArcCR);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same role rule as the dimension-domain search to dimension-default arcs.
        /// Only the arcs are recorded; the default concepts are not added to Members.
        /// </summary>
        private void SearchConsecutiveRelationshipsDimensionDefault(DimensionalRelationshipSet drs, ConsecutiveRelationshipsSet crs)
        {
            foreach (var hd in crs.HypercubeDimensions)
            {
                foreach (var itemDimensionDefault in this.dimensionDefaults.Keys)
                {
                    foreach (var dimensionDefault in this.dimensionDefaults[itemDimensionDefault])
                    {
                        if (hd.Dimension != null && hd.Dimension.Concept.Id.Equals(dimensionDefault.Dimension.Concept.Id))
                        {
                            if ((hd.TargetRole == null ? hd.SourceRole.Equals(dimensionDefault.SourceRole) : hd.TargetRole.Equals(dimensionDefault.SourceRole)))
                            {
                                crs.DimensionDefaults.Add(dimensionDefault);
                                drs.ArcRelationshipSet.Add(dimensionDefault.ArcCR);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes each dimension-domain in crs and keeps the domain-member arcs, from every role,
        /// that start at its domain concept. The arc's source role must match the
        /// dimension-domain's target role, or its source role when there is none. The arc and its
        /// member are added whether or not the arc is usable.
        /// </summary>
        private void SearchConsecutiveRelationshipsDomainMember(DimensionalRelationshipSet drs, ConsecutiveRelationshipsSet crs)
        {
            foreach (var dd in crs.DimensionDomains)
            {
                foreach (var itemDomainMember in this.DomainMembers.Keys) //each role
                {
                    var domainMemberList = this.DomainMembers[itemDomainMember];
                    foreach (var domainMember in domainMemberList)
                    {
                        if (dd.Domain.Concept != null && domainMember.Domain != null && dd.Domain.Concept.Id.Equals(domainMember.Domain.Id))
                        {
                            if ((dd.TargetRole == null ? dd.SourceRole.Equals(domainMember.SourceRole) :  dd.TargetRole.Equals(domainMember.SourceRole)))
                            {
                                crs.DomainMembers.Add(domainMember);
                                crs.Members.Add(domainMember.Member);
                                drs.ArcRelationshipSet.Add(domainMember.ArcCR);

                                // Only a usable arc with no target role pulls in its descendants,
                                // taken from the same role's list. Those descendants are followed
                                // regardless of their own usable flag or target role.
                                if (domainMember.TargetRole == null && domainMember.Usable)
                                {
                                    crs.DomainMembers.AddRange(GetAllDescendents(domainMember.Member, domainMemberList));
                                    crs.Members.AddRange(GetAllDescendents2(domainMember.Member, domainMemberList));
                                }

                                // With a target role, the usable arcs in that role's list that
                                // start at this member are taken. Each of those arcs also brings
                                // its descendants from the same list.
                                if (domainMember.TargetRole != null && DomainMembers.Keys.Contains(domainMember.TargetRole.AbsoluteUri))
                                {
                                    List<DomainMember> domainMemberInnerList = this.DomainMembers[domainMember.TargetRole.AbsoluteUri];
                                    foreach (var domainMemberInner in domainMemberInnerList)
                                    {
                                        if (domainMemberInner.Usable && domainMemberInner.Domain != null && domainMemberInner.Domain.Id.Equals(domainMember.Member.Id))
                                        {
                                            crs.DomainMembers.Add(domainMemberInner);
                                            crs.DomainMembers.AddRange(GetAllDescendents(domainMemberInner.Member, domainMemberInnerList));
                                            drs.ArcRelationshipSet.Add(domainMemberInner.ArcCR);
                                            crs.Members.Add(domainMemberInner.Member);
                                            crs.Members.AddRange(GetAllDescendents2(domainMemberInner.Member, domainMemberInnerList));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every arc reachable downward from member in the given list, depth first. For
        /// arcs A→B and B→C, starting at A gives A→B then B→C. Neither usable nor target role is
        /// checked.
        /// </summary>
        private List<DomainMember> GetAllDescendents(Concept member, List<DomainMember> domainMemberList)
        {
            List<DomainMember> members = new List<DomainMember>();

            foreach (var m in domainMemberList)
            {
                if (m.Domain.Id.Equals(member.Id) && !members.Contains(m))
                {
                    members.Add(m);
                    members.AddRange(GetAllDescendents(m.Member, domainMemberList));
                }
            }
            return members;
        }
        /// <summary>
        /// Performs the same walk as the list-based GetAllDescendents but collects member concepts
        /// instead of arcs. For the same arcs A→B and B→C, it gives B then C.
        /// </summary>
        private List<Concept> GetAllDescendents2(Concept member, List<DomainMember> domainMemberList)
        {
            List<Concept> members = new List<Concept>();

            foreach (var m in domainMemberList)
            {
                if (m.Domain.Id.Equals(member.Id) && !members.Contains(m.Member))
                {
                    members.Add(m.Member);
                    members.AddRange(GetAllDescendents2(m.Member, domainMemberList));
                }
            }
            return members;
        }

        /// <summary>
        /// Follows the locator's outgoing arcs that have the given arcrole and no target role. It
        /// collects the concept at each to end, then everything below that end.
        /// </summary>
        private List<Concept> GetAllDescendents(DTS dts, Locator locator, ArcRole arcRole)
        {
            List<Concept> concepts = new List<Concept>();

            foreach (var arc in locator.OutArcs)
            {
                if (arc.RoleType == arcRole && arc.TargetRole == null)
                {
                    Concept conceptDomain = dts.GetConceptByID(arc.ToLocator.HrefResourceId);
                    concepts.Add(conceptDomain);
                    concepts.AddRange(GetAllDescendents(dts, arc.ToLocator, arcRole));
                }
            }

            return concepts;
        }

        /// <summary>
        /// Returns all domain-member arcs, from every role key, that start at concept and sit in an
        /// extended link whose role equals sourceRole.
        /// </summary>
        private List<DomainMember> GetDomainMembers(Concept concept, string sourceRole)
        {
            List<DomainMember> members = new List<DomainMember>();
            foreach (var roleUri in DomainMembers.Keys)
            {
                foreach (var member in DomainMembers[roleUri])
                {
                    if (member.Domain.Id.Equals(concept.Id) && member.ArcCR.ExtendedLinkRole.Equals(sourceRole))
                    {
                        members.Add(member);
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Uses the same filter as GetDomainMembers but returns only the first match in key order,
        /// or null.
        /// </summary>
        private DomainMember GetDomainMember(Concept concept, string sourceRole)
        {
            foreach (var roleUri in DomainMembers.Keys)
            {
                foreach (var member in DomainMembers[roleUri])
                {
                    if (member.Domain.Id.Equals(concept.Id) && member.ArcCR.ExtendedLinkRole.Equals(sourceRole))
                    {
                        return member;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// True when any has-hypercube arc, in any role, has a primary item with the same id as
        /// concept.
        /// </summary>
        private bool IsPrimaryItemRootOfDRS(Concept concept)
        {
            foreach (var itemHasHypercube in hasHypercubes.Keys)
            {
                foreach (HasHypercube hh in hasHypercubes[itemHasHypercube])
                {
                    if (hh.PrimaryItem.Id.Equals(concept.Id))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first hypercube whose concept id equals id, or null. The ids passed in come
        /// from locator href resource ids.
        /// </summary>
        private Hypercube GetHypercubeById(string id)
        {
            foreach (var hypercube in hypercubes)
            {
                if (hypercube.Concept.Id.Equals(id))
                {
                    return hypercube;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first has-hypercube, in role key order, whose hypercube concept id equals
        /// id, or null.
        /// </summary>
        private HasHypercube GetHasHypercubeById(string id)
        {
            foreach (var itemHasHypercube in hasHypercubes.Keys)
            {
                foreach (HasHypercube hh in hasHypercubes[itemHasHypercube])
                {
                    if (hh.Hypercube.Concept.Id.Equals(id))
                    {
                        return hh;
                    }
                }
            }

            return null;
        }

        private Dimension GetDimensionById(string id)
        {
            foreach (var dimension in dimensions)
            {
                if (dimension.Concept.Id.Equals(id))
                {
                    return dimension;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares by reference, so a concept matches only if it is the very same Concept object
        /// stored in the dimension-domain, not merely an equal one.
        /// </summary>
        private Dimension GetDimensionByDomain(Concept concept)
        {
            foreach (var itemDimensionDomain in this.DimensionDomains.Keys)
            {
                foreach (var dimensionDomain in this.DimensionDomains[itemDimensionDomain])
                {

                    if ((object)dimensionDomain.Domain.Concept == (object)concept)
                    {
                        return dimensionDomain.Dimension;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Empties the built collections, skipping any that a setter made null.
        /// DimensionalRelationshipSets and the member-applied cache are left as they are, so
        /// answers already cached by IsMemberAppliedForDim remain.
        /// </summary>
        public void Clear()
        {
            hypercubes?.Clear();
            dimensions?.Clear();
            hasHypercubes?.Clear();
            hypercubeDimensions?.Clear();
            dimensionDomains?.Clear();
            dimensionDefaults?.Clear();
            domainMembers?.Clear();
            domainMemberBaseSets?.Clear();
            Inheritances?.Clear();

        }


        /// <summary>
        /// This is to provide caching of this operation, as part of improving 
        /// overall run-time performance of the conversion process.
        /// </summary>
        private void CheckMemberAppliedForDim(String dimension, String member, out Boolean verified, out Boolean applied)
        {
            // Both outputs start false. verified becomes true only when both the dimension and the
            // member are already keys, and applied then carries the stored answer.
            verified = false;
            applied = false;
            Dictionary<string, Boolean> memberDict;
            Boolean b;
            if (dimensionToMemberAppliedDict.TryGetValue(dimension, out memberDict)
                && memberDict.TryGetValue(member, out b))
            {
                applied = b;
                verified = true;
            }
        }

        /// <summary>
        /// This is to provide caching of this operation, as part of improving 
        /// overall run-time performance of the conversion process.
        /// </summary>
        private void SetMemberAppliedForDim(String dimension, String member, Boolean applied)
        {
            // Creates the inner dictionary the first time a dimension is seen, then adds or
            // overwrites the member's answer.
            Dictionary<string, Boolean> memberDict = null;
            if (!dimensionToMemberAppliedDict.TryGetValue(dimension, out memberDict))
            {
                memberDict = new Dictionary<string, Boolean>();
                dimensionToMemberAppliedDict.Add(dimension, memberDict);
            }

            Boolean b;
            if (!memberDict.TryGetValue(member, out b))
            {
                memberDict.Add(member, applied);
            }
            else
            {
                memberDict[member] = applied;
            }
        }

        /// <summary>
        /// This method attempts to see if the members is a valid member of a 
        /// specific dimension.
        /// </summary>
        /// <param name="dimension">The dimension of interest</param>
        /// <param name="member">The member that is to be verified</param>
        public Boolean IsMemberAppliedForDim(String dimension, String member)
        {
            // A cached answer is returned without scanning. The cache key is the dimension and
            // member strings exactly as given.
            Boolean verified = false, applied = false;
            CheckMemberAppliedForDim(dimension, member, out verified, out applied);
            if (verified)
            {
                return applied;
            }

            foreach (var itemDimensionDomain in this.DimensionDomains.Keys)
            {
                foreach (var dimensionDomain in this.DimensionDomains[itemDimensionDomain])
                {
                    // A name match on a dimension-domain target of this dimension, in any role, is
                    // enough to answer true. Names are compared without their namespace.
                    if (dimensionDomain.Domain.Concept.Qname.Name == member && dimensionDomain.Dimension.Concept.Qname.Name == dimension.GetLocalName())
                    {
                        SetMemberAppliedForDim(dimension, member, true);
                        return true;
                    }
                }
            }

            // For example, with a dimension-domain arc from the dimension to D and domain-member
            // arcs D→A and A→M in one role, asking for M finds ancestors A and D. D matches, so
            // the answer is true. Here the member is matched on Concept.Name, while the first pass
            // used the domain's Qname.Name.
            foreach (var itemDomainMember in this.DomainMembers.Keys)
            {
                var domainMemberList = this.DomainMembers[itemDomainMember];
                foreach (var domainMember in domainMemberList)
                {
                    // The member counts only when one of its ancestors in this role is a
                    // dimension-domain target of this dimension.
                    if (domainMember.Member.Name == member &&
                        GetAllAncestors(domainMember.Member, domainMemberList).Exists(ancestor => this.DimensionDomains.Keys.Any(role => this.DimensionDomains[role].Exists(dimensionDomain =>
                            dimensionDomain.Domain.Concept.Id.Equals(ancestor.Id) && dimensionDomain.Dimension.Concept.Qname.Name == dimension.GetLocalName()))))
                    {
                        SetMemberAppliedForDim(dimension, member, true);
                        return true;
                    }
                }

            }


            // A negative answer is cached as well. Cached answers are not refreshed if the maps
            // are changed later.
            SetMemberAppliedForDim(dimension, member, false);
            return false;

        }

        /// <summary>
        /// Collects every consecutive set whose primary item id matches and whose relationship set
        /// role equals DRSRole. The result is empty when there are none.
        /// </summary>
        internal List<ConsecutiveRelationshipsSet> GetConsecutiveRelationshipsSets(Concept primaryItem, string DRSRole)
        {
            var crss = new List<ConsecutiveRelationshipsSet>();

            foreach (var drs in this.DimensionalRelationshipSets)
            {
                foreach (var crs in drs.ConsecutiveRelationshipsSets)
                {
                    if (primaryItem.Id.Equals(crs.HasHypercube.PrimaryItem.Id) && drs.DRSRole.Equals(DRSRole))
                    {
                        crss.Add(crs);
                    }
                }
            }

            return crss;
        }

        /// <summary>
        /// Finds inheritances in role DRSRole that list primaryItem among their inherited concepts.
        /// It returns the consecutive sets of each inheriting primary item in that same role. For
        /// example, if P has a hypercube in role R and a domain-member arc P→C in R, asking for C
        /// and R returns P's sets.
        /// </summary>
        internal List<ConsecutiveRelationshipsSet> GetCRSInherited(Concept primaryItem, string DRSRole)
        {
            var crsHypercubeDimension = new List<ConsecutiveRelationshipsSet>();

            foreach (var inheritance in this.Inheritances)
            {
                foreach (var primaryItemInherited in inheritance.PrimaryItemsInherited)
                {
                    if (primaryItemInherited.Id.Equals(primaryItem.Id) && inheritance.SourceRole.Equals(DRSRole))
                    {
                        var crs = GetConsecutiveRelationshipsSets(inheritance.PrimaryItem, DRSRole);
                        if (crs.Count > 0)
                        {
                            crsHypercubeDimension.AddRange(crs);
                        }
                    }
                }
            }

            return crsHypercubeDimension;
        }

        /// <summary>
        /// Returns the dimensions of the hypercube-dimension arcs in crs that start at hypercube,
        /// one per arc, in arc order.
        /// </summary>
        private List<Dimension> GetDimensionsInHypercube(Hypercube hypercube, ConsecutiveRelationshipsSet crs)
        {
            var dimensions = new List<Dimension>();

            foreach (var hypercubeDimension in crs.HypercubeDimensions)
            {
                if (hypercubeDimension.Hypercube.Concept.Id.Equals(hypercube.Concept.Id))
                {
                    dimensions.Add(hypercubeDimension.Dimension);
                }
            }
            return dimensions;
        }

        /// <summary>
        /// Adds the domain of each matching dimension-domain only when that arc is usable, but
        /// always adds the domain's descendants reached over usable arcs. Members that are targets
        /// of unusable arcs are then dropped. For example, with an unusable arc from the dimension
        /// to D and arcs D→A usable and D→B unusable, the result is just A.
        /// </summary>
        private List<Concept> GetMembersOfDimension(Dimension dimension, ConsecutiveRelationshipsSet crs)
        {
            var members = new List<Concept>();

            foreach (var dimensionDomain in crs.DimensionDomains)
            {
                if (dimensionDomain.Usable && dimensionDomain.Dimension.Concept.Id.Equals(dimension.Concept.Id))
                {
                    members.Add(dimensionDomain.Domain.Concept);
                }

                if (dimensionDomain.Dimension.Concept.Id.Equals(dimension.Concept.Id))
                    members.AddRange(GetAllDescendents(dimensionDomain.Domain.Concept, crs));

            }

            foreach (var domainMember in crs.DomainMembers)
            {
                if (!domainMember.Usable)
                {
                    // Remove drops only the first copy, so a member listed twice keeps one copy.
                    if (members.Contains(domainMember.Member))
                    {
                        members.Remove(domainMember.Member);
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// For each consecutive set whose compositor is the all arcrole, only usable
        /// dimension-domain arcs whose domain matches count. For notAll, every matching arc counts.
        /// Each match adds the domain and its descendants reached over usable domain-member arcs.
        /// </summary>
        private List<Concept> GetMembersOfDomain(Domain domain, DimensionalRelationshipSet drs)
        {
            var members = new List<Concept>();

            foreach (var crs in drs.ConsecutiveRelationshipsSets)
            {
                if (crs.HasHypercube.Compositor.Equals("http://xbrl.org/int/dim/arcrole/all"))
                {
                    foreach (var dimensionDomain in crs.DimensionDomains)
                    {
                        if (dimensionDomain.Usable && dimensionDomain.Domain.Concept.Id.Equals(domain.Concept.Id))
                        {
                            members.Add(dimensionDomain.Domain.Concept);

                            members.AddRange(GetAllDescendents(dimensionDomain.Domain.Concept, crs));
                        }
                    }
                }

                if (crs.HasHypercube.Compositor.Equals("http://xbrl.org/int/dim/arcrole/notAll"))
                {
                    foreach (var dimensionDomain in crs.DimensionDomains)
                    {
                        if (dimensionDomain.Domain.Concept.Id.Equals(domain.Concept.Id))
                        {
                            members.Add(dimensionDomain.Domain.Concept);

                            members.AddRange(GetAllDescendents(dimensionDomain.Domain.Concept, crs));
                        }
                    }
                }

            }
            return members;
        }

        /// <summary>
        /// Compares concepts by id, not by reference.
        /// </summary>
        private bool ContainsMember(Concept memberToVerify, List<Concept> membersTemp)
        {
            foreach (var member in membersTemp)
            {
                if (member.Id.Equals(memberToVerify.Id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows only usable arcs within crs.DomainMembers, collecting each member and then its
        /// own descendants. Nothing is de-duplicated.
        /// </summary>
        private List<Concept> GetAllDescendents(Concept domain, ConsecutiveRelationshipsSet crs)
        {
            List<Concept> members = new List<Concept>();

            foreach (var domainMember in crs.DomainMembers)
            {
                if (domainMember.Usable && domainMember.Domain.Id.Equals(domain.Id))
                {
                    members.Add(domainMember.Member);
                    members.AddRange(GetAllDescendents(domainMember.Member, crs));
                }
            }
            return members;
        }

    }
}
