/*
 * Reads one XBRL definition linkbase file and turns it into a DefinitonLinkbaseBO holding
 * definition links, hypercubes, dimensions, domains and default dimensions. ReadDefinitionLinkbase
 * first clears any data left by an earlier read. FillMembers then streams the XML once, storing
 * each definitionLink, definitionArc, loc and roleRef in a dictionary under a sequential id and
 * registering that id in hash-keyed lookup tables. BuildDefinitionLinkbaseObject walks the stored
 * links and resolves arcs to locators through those tables, recursing through dimension-domain and
 * domain-member arcs to build nested trees. The dictionaries, tables and current link id are
 * shared instance state, so each read replaces the previous one's data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using TaxonomyReader.Model.XmlObject;
using TaxonomyReader.Helper;
using TaxonomyReader.Model;
using TaxonomyReader.Hash;

namespace TaxonomyReader.Controller
{
    /// <summary>
    /// ROLE_REF_DEFAULT_STRING, ARC_USE_PROHOBIT_STRING, GetFilteredIds and GetHref come from
    /// LinkbaseXmlReaderBase. No file stays open between calls, because FillMembers closes its
    /// reader in a using block; Dispose only empties the collected data.
    /// </summary>
    internal class DefinitonLinkbaseXmlReader : LinkbaseXmlReaderBase, IDisposable
    {
        #region VARIABLE_NAMES

        /// <summary>
        /// Arcrole URIs from the XBRL Dimensions specification, compared ordinally with each arc's
        /// arcrole attribute; TYPE_DA_ARC_STRING is compared with an arc's type attribute.
        /// </summary>
        private const string
        ARC_ROLE_HYPERCUBE_DIMENSION_STRING = "http://xbrl.org/int/dim/arcrole/hypercube-dimension",
        ARC_ROLE_DIMENSION_DOMAIN_STRING = "http://xbrl.org/int/dim/arcrole/dimension-domain",
        ARC_ROLE_DOMAIN_MEMBER_STRING = "http://xbrl.org/int/dim/arcrole/domain-member",
        ARC_ROLE_DIMENSION_DEFAULT_STRING = "http://xbrl.org/int/dim/arcrole/dimension-default",
        TYPE_DA_ARC_STRING = "arc";
        /// <summary>
        /// False for a fresh or just-cleared instance and true once a read has started; it tells
        /// ReadDefinitionLinkbase whether the tables must be emptied first.
        /// </summary>
        private bool _needReInit;
        /// <summary>
        /// Id of the definitionLink most recently opened by FillMembers. Every arc and loc read
        /// afterwards is tagged with it, which relies on the XML being read in document order with
        /// children after their link's start tag.
        /// </summary>
        private int _currentDefinitionLink_Id;

        #endregion

        #region DEFINTION_LINK_FORMATION

        #region FIND_DEFINITION_LINK_DATA_FUNCTIONS

        /// <summary>
        /// A hash bucket can hold ids whose key only shares the hash, so each candidate is
        /// rechecked on link id and exact label. The first full match wins; toReturn is reset after
        /// each miss so that null comes back when nothing matches.
        /// </summary>
        private Locator FindLocator(List<int> locatorIds, int definitionLinkId, string label)
        {
            Locator toReturn = null;
            for (int i = 0; i < locatorIds.Count; i++)
            {
                toReturn = _locators[locatorIds[i]];
                if (toReturn.Parent_Id.Equals(definitionLinkId) && string.Equals(toReturn.Label, label, StringComparison.Ordinal))
                    break;
                toReturn = null;
            }
            return toReturn;
        }

        /// <summary>
        /// Returns the first roleRef among the candidates whose roleURI matches exactly, or null.
        /// RoleRefs belong to the whole linkbase, so no link id is compared.
        /// </summary>
        private RoleRef FindRoleRef(List<int> roleRefIds, string roleURI)
        {
            RoleRef toReturn = null;
            for (int i = 0; i < roleRefIds.Count; i++)
            {
                toReturn = _roleRefs[roleRefIds[i]];
                if (string.Equals(toReturn.RoleURI, roleURI, StringComparison.Ordinal))
                    break;
                toReturn = null;
            }
            return toReturn;
        }

        /// <summary>
        /// Collects every locator of the link whose Href ends with href, compared ordinally, so
        /// several locators with different labels but the same target are all returned. Example:
        /// href "s.xsd#A" matches a locator Href "../s.xsd#A" but not "s.xsd#AB".
        /// </summary>
        private List<Locator> FindLocators_LikeHref(List<int> locatorIds, int definitionLinkId, string href)
        {
            List<Locator> toReturn = new List<Locator>();
            Locator selectedLocator;
            for (int i = 0; i < locatorIds.Count; i++)
            {
                selectedLocator = _locators[locatorIds[i]];
                if (selectedLocator.Parent_Id.Equals(definitionLinkId) && selectedLocator.Href.EndsWith(href, StringComparison.Ordinal))
                    toReturn.Add(selectedLocator);
            }
            return toReturn;
        }

        /// <summary>
        /// Returns the arc objects rather than ids, for the tree builders that read To, Use and
        /// Order. Candidates are rechecked on link id, From and arcrole so hash collisions drop
        /// out.
        /// </summary>
        private List<DefinitionArc> FindDefinitionArcs(List<int> defAcrsIds, int definitionLinkId, string from, string arcRole)
        {
            List<DefinitionArc> toReturn = new List<DefinitionArc>();
            DefinitionArc selected;
            for (int i = 0; i < defAcrsIds.Count; i++)
            {
                selected = _definitionArcs[defAcrsIds[i]];
                if (selected.DefinitionLink_Id.Equals(definitionLinkId) && string.Equals(selected.From, from, StringComparison.Ordinal) &&
                    string.Equals(selected.ArcRole, arcRole, StringComparison.Ordinal))
                    toReturn.Add(selected);
            }
            return toReturn;
        }

        /// <summary>
        /// Returns arc indexes rather than objects, so callers can hand them to DefineCube or read
        /// _definitionArcs directly. Matching is on link id, type and arcrole, all ordinal.
        /// </summary>
        private List<int> CheckDefinitionArcId_TypeArcRole(List<int> defAcrsIds, int definitionLinkId, string type, string arcRole)
        {
            List<int> IdList = new List<int>();
            DefinitionArc selected;
            int index = 0;
            for (int i = 0; i < defAcrsIds.Count; i++)
            {
                index = defAcrsIds[i];
                selected = _definitionArcs[index];
                if (selected.DefinitionLink_Id.Equals(definitionLinkId) && string.Equals(selected.Type, type, StringComparison.Ordinal) &&
                    string.Equals(selected.ArcRole, arcRole, StringComparison.Ordinal))
                    IdList.Add(index);
            }
            return IdList;
        }

        /// <summary>
        /// Same filtering as the type variant but on From; used to gather hypercube-dimension arcs
        /// from each label of a hypercube.
        /// </summary>
        private List<int> CheckDefinitionArcId_FromArcRole(List<int> defAcrsIds, int definitionLinkId, string from, string arcRole)
        {
            List<int> IdList = new List<int>();
            DefinitionArc selected;
            int index = 0;
            for (int i = 0; i < defAcrsIds.Count; i++)
            {
                index = defAcrsIds[i];
                selected = _definitionArcs[index];
                if (selected.DefinitionLink_Id.Equals(definitionLinkId) && string.Equals(selected.From, from, StringComparison.Ordinal) &&
                    string.Equals(selected.ArcRole, arcRole, StringComparison.Ordinal))
                    IdList.Add(index);
            }
            return IdList;
        }

        #endregion

        #region Linkbase_ELEMENT_DATAS

        /// <summary>
        /// Parsed elements keyed by insertion order: each key is the dictionary's Count when the
        /// element was added, so ids run 0, 1, 2 and these ids are what the lookup tables store.
        /// </summary>
        private Dictionary<int, DefinitionLink> _definitionLinks = new Dictionary<int, DefinitionLink>();
        private Dictionary<int, DefinitionArc> _definitionArcs = new Dictionary<int, DefinitionArc>();
        private Dictionary<int, Locator> _locators = new Dictionary<int, Locator>();
        private Dictionary<int, RoleRef> _roleRefs = new Dictionary<int, RoleRef>();

        #endregion

        #region Linkbase_ELEMENT_KEYS

        /// <summary>
        /// Lookup tables from a HashCodeGenerator hash of a composite key to the ids stored under
        /// it; each name lists its key parts, so Keys_DefArcs_DefLinkId_From_ArcRole maps hash(link
        /// id, from, arcrole) to arc ids. Because different keys can share a hash, readers recheck
        /// the real fields after lookup.
        /// </summary>
        private HashTable<int, List<int>>
        Keys_DefArcs_DefLinkId_Type_ArcRole = new HashTable<int, List<int>>(),
        Keys_DefArcs_DefLinkId_From_ArcRole = new HashTable<int, List<int>>(),
        Keys_DefArcs_DefLinkId_ArcRole = new HashTable<int, List<int>>(),
        Keys_DefArcs_DefLinkId_ContextElement = new HashTable<int, List<int>>(),
        Keys_Locs_DefLinkId_Label = new HashTable<int, List<int>>(),
        Keys_Locs_DefLinkId = new HashTable<int, List<int>>(),
        Keys_RoleRefs_RoleURI = new HashTable<int, List<int>>();

        #endregion

        /// <summary>
        /// Full path given to the constructor; FillMembers opens it and
        /// BuildDefinitionLinkbaseObject takes its last backslash-separated segment as the Href.
        /// </summary>
        readonly string _definitionLinkPath = string.Empty;
        /// <summary>
        /// Rejects a null, empty or whitespace-only path with ArgumentNullException; the file
        /// itself is not opened until ReadDefinitionLinkbase.
        /// </summary>
        internal DefinitonLinkbaseXmlReader(string definitionLinkPath)
        {
            if (string.IsNullOrWhiteSpace(definitionLinkPath))
            {
                throw new ArgumentNullException(nameof(definitionLinkPath));
            }
            _definitionLinkPath = definitionLinkPath;
        }

        /// <summary>
        /// Can be called repeatedly on one instance: the first call starts from the field
        /// initializers, and each later call clears the previous read's data before parsing again.
        /// </summary>
        internal DefinitonLinkbaseBO ReadDefinitionLinkbase()
        {
            if (_needReInit)
            {
                ReInitMembers();
                // ReInitMembers sets the flag to false, so it has to be set back to true after
                // clearing.
                _needReInit = true;
            }
            else
            {
                _needReInit = true;
            }
            // Parsing has to finish first, because the builder only reads the dictionaries and
            // tables that FillMembers fills.
            FillMembers();
            return BuildDefinitionLinkbaseObject();
        }

        /// <summary>
        /// Produces one DefinitionLinkBO for each stored link whose role has a matching roleRef or
        /// equals ROLE_REF_DEFAULT_STRING; other links are dropped. A link with no contextElement
        /// arcs always gets exactly one hypercube, while a link with such arcs gets one per usable
        /// arc.
        /// </summary>
        private DefinitonLinkbaseBO BuildDefinitionLinkbaseObject()
        {
            DefinitonLinkbaseBO toReturn = new DefinitonLinkbaseBO
            {
                DefintionLinks = new List<DefinitionLinkBO>()
            };
            // Splits on backslash only: "C:\tax\def.xml" gives "def.xml", while a path written
            // with forward slashes is kept whole.
            string[] splittedPath = _definitionLinkPath.Split('\\');
            toReturn.Href = splittedPath[splittedPath.Length - 1];
            if (_definitionLinks.Count > 0)
            {
                List<HyperCubeBO> hypercubes;
                int hash;
                List<int> defArcIndexes;
                DefinitionLink definitionLink;
                DefinitionLinkBO definitionLinkBO;
                RoleRef roleRef = null;
                HyperCubeBO hyperCubeBO;
                HycDimension hycDimension;
                HycDomain hycDomain;
                Locator locator;
                foreach (var definitionLinkIndex in _definitionLinks.Keys)
                {
                    definitionLink = _definitionLinks[definitionLinkIndex];
                    hash = HashCodeGenerator.GetHashFromString(definitionLink.Role);
                    // The role is matched exactly; for the default role roleRef may stay null,
                    // which leaves the link's Href null.
                    roleRef = FindRoleRef(GetFilteredIds(Keys_RoleRefs_RoleURI, hash), definitionLink.Role);

                    if (roleRef == null && !string.Equals(definitionLink.Role, ROLE_REF_DEFAULT_STRING, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    definitionLinkBO = new DefinitionLinkBO
                    {
                        ExtendedLinkRole = definitionLink.Role,
                        Href = roleRef?.Href
                    };
                    hypercubes = new List<HyperCubeBO>();

                    hash = HashCodeGenerator.GetHashFromInt(definitionLinkIndex);
                    // Ids of this link's arcs that carried a non-empty contextElement attribute,
                    // as registered by SetDefinitionArcsHasContextElemnt.
                    List<int> defArcCntstElmnt = GetFilteredIds(Keys_DefArcs_DefLinkId_ContextElement, hash);

                    // Without contextElement arcs the link becomes a single cube whose TargetRole
                    // is the link role. Arcroles are tried in turn: hypercube-dimension, then
                    // dimension-domain, then domain-member.
                    if (defArcCntstElmnt.Count == 0)
                    {
                        hyperCubeBO = new HyperCubeBO
                        {
                            TargetRole = definitionLinkBO.ExtendedLinkRole
                        };
                        hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, TYPE_DA_ARC_STRING, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                        defArcIndexes = CheckDefinitionArcId_TypeArcRole(GetFilteredIds(Keys_DefArcs_DefLinkId_Type_ArcRole, hash), definitionLinkIndex, TYPE_DA_ARC_STRING, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                        if (defArcIndexes.Count == 0)
                        {
                            hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, TYPE_DA_ARC_STRING, ARC_ROLE_DIMENSION_DOMAIN_STRING);
                            defArcIndexes = CheckDefinitionArcId_TypeArcRole(GetFilteredIds(Keys_DefArcs_DefLinkId_Type_ArcRole, hash), definitionLinkIndex, TYPE_DA_ARC_STRING, ARC_ROLE_DIMENSION_DOMAIN_STRING);
                            // The link has dimension-domain arcs but no hypercube-dimension arcs.
                            // Only the first arc's From becomes the dimension, and since
                            // DefineCube is not called the cube gets no primary element.
                            if (defArcIndexes.Count > 0)
                            {
                                hycDimension = new HycDimension
                                {
                                    Dimension_Label = _definitionArcs[defArcIndexes[0]].From
                                };
                                FillDomainsForDimension(definitionLinkIndex, hycDimension);
                                hyperCubeBO.Dimensions = new List<HycDimension>() { hycDimension };
                                hypercubes.Add(hyperCubeBO);
                            }
                            else
                            {
                                // Last fallback: the domain-member arc indexes go to DefineCube,
                                // so GetDimensions turns each arc's To into a dimension. With no
                                // such arcs the cube is still added, with an empty dimension list.
                                hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, TYPE_DA_ARC_STRING, ARC_ROLE_DOMAIN_MEMBER_STRING);
                                defArcIndexes = CheckDefinitionArcId_TypeArcRole(GetFilteredIds(Keys_DefArcs_DefLinkId_Type_ArcRole, hash), definitionLinkIndex, TYPE_DA_ARC_STRING, ARC_ROLE_DOMAIN_MEMBER_STRING);
                                DefineCube(definitionLinkIndex, hypercubes, hyperCubeBO, defArcIndexes);
                            }
                        }
                        else
                        {
                            // Hypercube-dimension arcs exist, so their To labels become the cube's
                            // dimensions.
                            DefineCube(definitionLinkIndex, hypercubes, hyperCubeBO, defArcIndexes);
                        }
                    }
                    else if (defArcCntstElmnt.Count > 0)
                    {
                        DefinitionArc defArc;
                        Locator primElemLocator;
                        List<Locator> primeElemLocatorsAsHrefs;
                        // Each non-prohibited contextElement arc yields a cube defined on its From
                        // element. The cube is added only when its To label has a locator in this
                        // link and at least one locator's Href ends with the cube's href.
                        foreach (var defArcIndex in defArcCntstElmnt)
                        {
                            defArc = _definitionArcs[defArcIndex];
                            if (string.Equals(defArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                                continue;
                            hyperCubeBO = new HyperCubeBO
                            {
                                HypercubeDefinedOn = defArc.From,
                            };
                            // The From locator only supplies the primary element's href; without
                            // it HypercubeDefinedOnHref stays unset but the cube is still built.
                            hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, defArc.From);
                            primElemLocator = FindLocator(GetFilteredIds(Keys_Locs_DefLinkId_Label, hash), definitionLinkIndex, defArc.From);
                            if (primElemLocator != null)
                            {
                                hyperCubeBO.HypercubeDefinedOnHref = GetHref(primElemLocator.Href);
                            }
                            hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, defArc.To);
                            primElemLocator = FindLocator(GetFilteredIds(Keys_Locs_DefLinkId_Label, hash), definitionLinkIndex, defArc.To);
                            if (primElemLocator != null)
                            {
                                hyperCubeBO.Hypercube_Label = defArc.To;
                                hyperCubeBO.TargetRoleRef = defArc.TargetRole;
                                hyperCubeBO.Hypercube_Href = GetHref(primElemLocator.Href);
                                hyperCubeBO.Hypercube_Title = primElemLocator.Title;
                                // Enum.TryParse is case-sensitive here, so a value whose case
                                // differs from a ContextElement member name leaves ContextElement
                                // at its default.
                                if (Enum.TryParse<ContextElement>(defArc.ContextElement, out var context))
                                {
                                    hyperCubeBO.ContextElement = context;
                                }
                                hyperCubeBO.ArcRole = (ArcRole)defArc.ArcRole.GetEnumValue(typeof(ArcRole));

                                hash = HashCodeGenerator.GetHashFromInt(definitionLinkIndex);
                                // The hypercube may appear under several labels in this link.
                                // Every locator whose Href ends with the cube's href is gathered,
                                // so hypercube-dimension arcs starting at any of those labels
                                // count.
                                primeElemLocatorsAsHrefs = FindLocators_LikeHref(GetFilteredIds(Keys_Locs_DefLinkId, hash), definitionLinkIndex, hyperCubeBO.Hypercube_Href);
                                if (primeElemLocatorsAsHrefs.Count > 0)
                                {
                                    List<int> dimensionArcIndexes = new List<int>();
                                    List<int> iList;
                                    for (int i = 0; i < primeElemLocatorsAsHrefs.Count; i++)
                                    {
                                        primElemLocator = primeElemLocatorsAsHrefs[i];
                                        hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, primElemLocator.Label, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                                        iList = CheckDefinitionArcId_FromArcRole(GetFilteredIds(Keys_DefArcs_DefLinkId_From_ArcRole, hash), definitionLinkIndex, primElemLocator.Label, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                                        if (iList.Count > 0)
                                        {
                                            for (int j = 0; j < iList.Count; j++)
                                            {
                                                // Two matching locators that share a label return
                                                // the same arc ids, so each index is added only
                                                // once; lists [4, 7] and [4, 7] give [4, 7].
                                                if (!dimensionArcIndexes.Contains(iList[j]))
                                                    dimensionArcIndexes.Add(iList[j]);
                                            }
                                        }
                                    }
                                    DefineCube(definitionLinkIndex, hypercubes, hyperCubeBO, dimensionArcIndexes);
                                }
                            }
                        }
                    }
                    definitionLinkBO.HyperCubes = hypercubes;
                    // Default dimensions are read for every kept link, whichever hypercube path
                    // ran above. The ids come straight from the (link id, arcrole) table without
                    // the field recheck used elsewhere.
                    hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, ARC_ROLE_DIMENSION_DEFAULT_STRING);
                    defArcIndexes = GetFilteredIds(Keys_DefArcs_DefLinkId_ArcRole, hash);
                    if (defArcIndexes.Count > 0)
                    {
                        if (definitionLinkBO.DefaultDimensions == null)
                        {
                            definitionLinkBO.DefaultDimensions = new List<HycDimension>();
                        }
                        // foreach keeps enumerating the list it started with, so reusing
                        // defArcIndexes below for locator ids does not disturb this loop.
                        foreach (var item in defArcIndexes)
                        {
                            DefinitionArc defArc = _definitionArcs[item];
                            if (!string.Equals(defArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                            {
                                hycDimension = new HycDimension
                                {
                                    Dimension_Label = defArc.From,
                                };
                                // The first locator id under hash(link id, From) is used directly
                                // rather than through FindLocator; with no id the dimension gets
                                // no Href or title.
                                hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, defArc.From);
                                defArcIndexes = GetFilteredIds(Keys_Locs_DefLinkId_Label, hash);
                                if (defArcIndexes.Count > 0)
                                {
                                    locator = _locators[defArcIndexes[0]];
                                    hycDimension.Href = GetHref(locator.Href);
                                    hycDimension.Dimension_Title = locator.Title;
                                }
                                // Each default arc gives one dimension with exactly one domain,
                                // the arc's To; no child domains are built for it.
                                hycDomain = new HycDomain
                                {
                                    Domain_Label = defArc.To
                                };
                                hash = HashCodeGenerator.GetHashFromComplex(definitionLinkIndex, defArc.To);
                                defArcIndexes = GetFilteredIds(Keys_Locs_DefLinkId_Label, hash);
                                if (defArcIndexes.Count > 0)
                                {
                                    locator = _locators[defArcIndexes[0]];
                                    // Initial_Domain_Href keeps the raw locator href while Href
                                    // holds the GetHref form, as the other domain builders do.
                                    hycDomain.Initial_Domain_Href = locator.Href;
                                    hycDomain.Href = GetHref(locator.Href);
                                    hycDomain.Domain_Title = locator.Title;
                                }
                                hycDimension.Domains = new List<HycDomain>() { hycDomain };
                                definitionLinkBO.DefaultDimensions.Add(hycDimension);
                            }
                        }
                    }
                    // The link is added even when it ends up with no hypercubes and no default
                    // dimensions.
                    toReturn.DefintionLinks.Add(definitionLinkBO);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Fulfills cube structure and adds to hypercubes parameter.
        /// </summary>
        private void DefineCube(int definitionLinkId, List<HyperCubeBO> hypercubes, HyperCubeBO hyperCubeBO, List<int> defArcIndexes)
        {
            // Dimensions and the primary element are filled before the cube is appended, so the
            // list only receives finished cubes. Every call appends a cube, even when the index
            // list is empty.
            hyperCubeBO.Dimensions = GetDimensions(definitionLinkId, defArcIndexes);
            FillHycPrimaryElement(definitionLinkId, hyperCubeBO);
            hypercubes.Add(hyperCubeBO);
        }

        /// <summary>
        /// Fills HycPrimElement for hyperCubeBO constructing childs where necessary.
        /// </summary>
        private void FillHycPrimaryElement(int definitionLinkId, HyperCubeBO hyperCubeBO)
        {
            // The primary element is looked up by label in this link; with no locator for that
            // label HycPrimElement stays unset and no element tree is built.
            int hash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, hyperCubeBO.HypercubeDefinedOn);
            Locator locator = FindLocator(GetFilteredIds(Keys_Locs_DefLinkId_Label, hash), definitionLinkId, hyperCubeBO.HypercubeDefinedOn);
            HycElement hycElement;
            if (locator != null)
            {
                hycElement = new HycElement
                {
                    Id_Label = hyperCubeBO.HypercubeDefinedOn,
                    Href = GetHref(locator.Href),
                    Id_Title = locator.Title
                };
                hyperCubeBO.HycPrimElement = hycElement;
                FillHycElements(definitionLinkId, hycElement);
            }
        }

        /// <summary>
        /// Builds the primary element tree depth first. Children are found through the element's
        /// Href, not its label: every locator whose Href ends with it counts as a label of the same
        /// concept, and domain-member arcs from any of them become children. Recursion goes on from
        /// each child until no further domain-member arcs lead on.
        /// </summary>
        private void FillHycElements(int definitionLinkId, HycElement hycPrimeElement)
        {
            // An existing Children list is appended to, not replaced.
            if (hycPrimeElement.Children == null)
            {
                hycPrimeElement.Children = new List<HycElement>();
            }
            int hash = HashCodeGenerator.GetHashFromInt(definitionLinkId);
            List<Locator> locators = FindLocators_LikeHref(GetFilteredIds(Keys_Locs_DefLinkId, hash), definitionLinkId, hycPrimeElement.Href);
            if (locators.Count > 0)
            {
                Locator locator, siblingLocator;
                List<DefinitionArc> defArcs;
                for (int i = 0; i < locators.Count; i++)
                {
                    locator = locators[i];
                    hash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, locator.Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
                    defArcs = FindDefinitionArcs(GetFilteredIds(Keys_DefArcs_DefLinkId_From_ArcRole, hash), definitionLinkId, locator.Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
                    if (defArcs.Count > 0)
                    {
                        for (int j = 0; j < defArcs.Count; j++)
                        {
                            var defArc = defArcs[j];
                            // Prohibited arcs are skipped, and so is any arc whose To label has no
                            // locator in this link.
                            if (string.Equals(defArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                                continue;
                            hash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, defArc.To);
                            siblingLocator = FindLocator(GetFilteredIds(Keys_Locs_DefLinkId_Label, hash), definitionLinkId, defArc.To);
                            if (siblingLocator != null)
                            {
                                HycElement hycElement = new HycElement
                                {
                                    Id_Label = defArc.To,
                                    Href = GetHref(siblingLocator.Href),
                                    Id_Title = siblingLocator.Title,
                                    Use = defArc.Use,
                                };
                                // Order is parsed with the invariant culture first. The second
                                // attempt swaps '.' for ',' and uses the current culture. If
                                // neither parse works, or the attribute is absent, Order keeps
                                // its default.
                                if (double.TryParse(defArc.Order, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                                {
                                    hycElement.Order = val;
                                }
                                else if (double.TryParse(defArc.Order.Replace(".", ","), out val))
                                {
                                    hycElement.Order = val;
                                }
                                hycPrimeElement.Children.Add(hycElement);
                                FillHycElements(definitionLinkId, hycElement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns hyperCube's diemsions.
        /// </summary>
        private List<HycDimension> GetDimensions(int definitionLinkId, List<int> defArcIndexes)
        {
            // Returns an empty list for no indexes. The link id is checked again, prohibited arcs
            // are skipped, and an arc whose To has no locator is dropped. Every dimension is
            // marked Hypercube_Dimension, whatever arcrole its arc carried.
            List<HycDimension> hycDimensions = new List<HycDimension>();
            if (defArcIndexes.Count > 0)
            {
                DefinitionArc defArc;
                Locator primElemLocator;
                int hash;
                for (int i = 0; i < defArcIndexes.Count; i++)
                {
                    defArc = _definitionArcs[defArcIndexes[i]];
                    if (!defArc.DefinitionLink_Id.Equals(definitionLinkId) || string.Equals(defArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                        continue;
                    // DefinitionLink_Id equals definitionLinkId here, because arcs from other
                    // links were skipped above.
                    hash = HashCodeGenerator.GetHashFromComplex(defArc.DefinitionLink_Id, defArc.To);
                    primElemLocator = FindLocator(GetFilteredIds(Keys_Locs_DefLinkId_Label, hash), definitionLinkId, defArc.To);
                    if (primElemLocator != null)
                    {
                        HycDimension hycDimension = new HycDimension
                        {
                            TargetRoleRef = defArc.TargetRole,
                            Dimension_Label = defArc.To,
                            Href = GetHref(primElemLocator.Href),
                            Initial_Dimension_Href = primElemLocator.Href,
                            Dimension_Title = primElemLocator.Title,
                            ArcRole = ArcRole.Hypercube_Dimension
                        };
                        FillDomainsForDimension(defArc.DefinitionLink_Id, hycDimension);
                        hycDimensions.Add(hycDimension);
                    }
                }
            }
            return hycDimensions;
        }

        /// <summary>
        /// Fills hycDimension's Domains list if necessary.
        /// </summary>
        private void FillDomainsForDimension(int definitionLinkId, HycDimension hycDimension)
        {
            // Unlike FillHycElements, domains are found by the dimension's label only, not through
            // locators sharing its href. Each non-prohibited dimension-domain arc whose To has a
            // locator adds one top-level domain, which FillHycDomains then expands.
            if (hycDimension.Domains == null)
            {
                hycDimension.Domains = new List<HycDomain>();
            }
            int hash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, hycDimension.Dimension_Label, ARC_ROLE_DIMENSION_DOMAIN_STRING);
            List<DefinitionArc> defArcs = FindDefinitionArcs(GetFilteredIds(Keys_DefArcs_DefLinkId_From_ArcRole, hash), definitionLinkId, hycDimension.Dimension_Label, ARC_ROLE_DIMENSION_DOMAIN_STRING);
            if (defArcs.Count > 0)
            {
                DefinitionArc defArc;
                Locator locator;
                HycDomain hycDomain = null;
                for (int i = 0; i < defArcs.Count; i++)
                {
                    defArc = defArcs[i];
                    if (string.Equals(defArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                        continue;
                    hash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, defArc.To);
                    locator = FindLocator(GetFilteredIds(Keys_Locs_DefLinkId_Label, hash), definitionLinkId, defArc.To);
                    if (locator != null)
                    {
                        hycDomain = new HycDomain
                        {
                            ArcRole = ArcRole.Dimension_Domain,
                            Domain_Label = defArc.To,
                            Initial_Domain_Href = locator.Href,
                            Href = GetHref(locator.Href),
                            Domain_Title = locator.Title
                        };
                        hycDimension.Domains.Add(hycDomain);
                        FillHycDomains(definitionLinkId, hycDomain);
                    }
                }
            }
        }

        /// <summary>
        /// Fills recoursively all childeren HycDomains of hycDomain providing no Arc Use is Prohibited.
        /// </summary>
        private void FillHycDomains(int definitionLinkId, HycDomain hycDomain)
        {
            if (hycDomain.ChildDomains == null)
            {
                hycDomain.ChildDomains = new List<HycDomain>();
            }
            // Children come from domain-member arcs whose From is exactly this domain's label in
            // this link. Each child is built fully, depth first, before the next sibling.
            int hash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, hycDomain.Domain_Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
            List<DefinitionArc> defArcs = FindDefinitionArcs(GetFilteredIds(Keys_DefArcs_DefLinkId_From_ArcRole, hash), definitionLinkId, hycDomain.Domain_Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
            if (defArcs.Count > 0)
            {
                DefinitionArc defArc;
                Locator locator;
                HycDomain childDomain = null;
                for (int i = 0; i < defArcs.Count; i++)
                {
                    defArc = defArcs[i];
                    if (string.Equals(defArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                        continue;
                    hash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, defArc.To);
                    locator = FindLocator(GetFilteredIds(Keys_Locs_DefLinkId_Label, hash), definitionLinkId, defArc.To);
                    if (locator != null)
                    {
                        childDomain = new HycDomain
                        {
                            ArcRole = ArcRole.Domain_Member,
                            Domain_Label = defArc.To,
                            Initial_Domain_Href = locator.Href,
                            Href = GetHref(locator.Href),
                            Domain_Title = locator.Title
                        };
                        hycDomain.ChildDomains.Add(childDomain);
                        FillHycDomains(definitionLinkId, childDomain);
                    }
                }
            }
        }


        /// <summary>
        /// Streams the file once with XmlTextReader. pathStack holds the qualified names of open
        /// non-empty elements, so its top is the parent of the current element. An element is
        /// stored only when that parent ends with the expected name, which lets prefixed names such
        /// as link:linkbase match.
        /// </summary>
        private void FillMembers()
        {
            Stack<string> pathStack = new Stack<string>();
            string currentElementParentString = string.Empty;
            using (XmlTextReader reader = new XmlTextReader(_definitionLinkPath))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // A definitionLink is recorded only directly under the linkbase and only
                        // when it has content; an empty one takes no id.
                        if (string.Equals(reader.LocalName, "definitionLink", StringComparison.OrdinalIgnoreCase))
                        {
                            currentElementParentString = pathStack.Peek();
                            if (currentElementParentString.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase) && !reader.IsEmptyElement)
                            {
                                FillDefinitionLinks(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, "definitionArc", StringComparison.OrdinalIgnoreCase))
                        {
                            currentElementParentString = pathStack.Peek();
                            if (currentElementParentString.EndsWith("definitionLink", StringComparison.OrdinalIgnoreCase))
                            {
                                FillDefinitionArcs(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, "loc", StringComparison.OrdinalIgnoreCase))
                        {
                            currentElementParentString = pathStack.Peek();
                            if (currentElementParentString.EndsWith("definitionLink", StringComparison.OrdinalIgnoreCase))
                            {
                                FillLocators(reader);
                            }
                        }
                        else if (string.Equals(reader.LocalName, "roleRef", StringComparison.OrdinalIgnoreCase))
                        {
                            currentElementParentString = pathStack.Peek();
                            if (currentElementParentString.EndsWith("linkbase", StringComparison.OrdinalIgnoreCase))
                            {
                                FillRoleRefs(reader);
                            }
                        }
                        // The Fill methods leave the reader on an attribute; it has to move back
                        // to the element before IsEmptyElement and Name refer to the element
                        // again.
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            reader.MoveToElement();
                        }
                        // Only elements with content are pushed, because an empty element has no
                        // EndElement to pop it. On an element node MoveToContent stays where it
                        // is, so in effect this tests IsEmptyElement.
                        if ((reader.MoveToContent() != XmlNodeType.EndElement) && !reader.IsEmptyElement)
                        {
                            pathStack.Push(reader.Name);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        // Pops only when the end tag's qualified name equals the top of the stack.
                        currentElementParentString = pathStack.Peek();
                        if (string.Equals(reader.Name, currentElementParentString, StringComparison.Ordinal))
                        {
                            pathStack.Pop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the next sequential id and makes it current, so the arcs and locators that follow
        /// are tagged with it. Attributes are matched by local name ignoring case, so xlink:role
        /// and xlink:type are picked up whatever their prefix.
        /// </summary>
        private void FillDefinitionLinks(XmlTextReader reader)
        {
            _currentDefinitionLink_Id = _definitionLinks.Count;
            DefinitionLink definitionLink = new DefinitionLink();
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    definitionLink.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "role", StringComparison.OrdinalIgnoreCase))
                {
                    definitionLink.Role = reader.Value;
                }
            }
            _definitionLinks.Add(_currentDefinitionLink_Id, definitionLink);
        }

        /// <summary>
        /// The index is fixed before the attribute loop, so the contextElement registration can use
        /// it before the arc is stored. Unknown attributes are ignored and missing ones keep their
        /// default.
        /// </summary>
        private void FillDefinitionArcs(XmlTextReader reader)
        {
            DefinitionArc definitionArc = new DefinitionArc();
            int index = _definitionArcs.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "arcrole", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.ArcRole = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "from", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.From = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "to", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.To = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "title", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.Title = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "order", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.Order = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "contextelement", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.ContextElement = reader.Value;
                    // Only a non-empty contextElement puts the arc into the per-link table that
                    // BuildDefinitionLinkbaseObject uses to choose its contextElement path.
                    if (!string.IsNullOrEmpty(definitionArc.ContextElement))
                    {
                        SetDefinitionArcsHasContextElemnt(index, _currentDefinitionLink_Id);
                    }
                }
                else if (string.Equals(reader.LocalName, "closed", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.Closed = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "targetRole", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.TargetRole = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "use", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.Use = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "priority", StringComparison.OrdinalIgnoreCase))
                {
                    definitionArc.Priority = reader.Value;
                }
            }
            // Indexing waits until every attribute is read, because the keys combine type, from
            // and arcrole.
            definitionArc.DefinitionLink_Id = _currentDefinitionLink_Id;
            _definitionArcs.Add(index, definitionArc);
            SetDefinitionArcsSerachKeys(index, definitionArc, _currentDefinitionLink_Id);
        }

        #region Linkbase_ELEMENT_DATA_HASH_SETTING

        /// <summary>
        /// Sets new Keys K1_Type_ArcRole K2_From_ArcRole to this element.
        /// </summary>
        private void SetDefinitionArcsSerachKeys(int definitionArcIndex, DefinitionArc definitionArc, int definitionLink_Id)
        {
            // Registers the arc under three hashes: (link id, type, arcrole), (link id, from,
            // arcrole) and (link id, arcrole). A bucket is created on first use, and an id already
            // present is not added twice.
            int hash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, definitionArc.Type, definitionArc.ArcRole);
            List<int> _definitionArcsHashValue;
            // KEY_1 for Dimensions
            if (Keys_DefArcs_DefLinkId_Type_ArcRole.TryGetValue(hash, out _definitionArcsHashValue))
            {
                if (!_definitionArcsHashValue.Contains(definitionArcIndex))
                    _definitionArcsHashValue.Add(definitionArcIndex);
            }
            else
            {
                Keys_DefArcs_DefLinkId_Type_ArcRole.Add(hash, new List<int>() { definitionArcIndex });
            }
            _definitionArcsHashValue = null;
            hash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, definitionArc.From, definitionArc.ArcRole);
            // KEY_2 for Domains
            if (Keys_DefArcs_DefLinkId_From_ArcRole.TryGetValue(hash, out _definitionArcsHashValue))
            {
                if (!_definitionArcsHashValue.Contains(definitionArcIndex))
                    _definitionArcsHashValue.Add(definitionArcIndex);
            }
            else
            {
                Keys_DefArcs_DefLinkId_From_ArcRole.Add(hash, new List<int>() { definitionArcIndex });
            }
            _definitionArcsHashValue = null;
            hash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, definitionArc.ArcRole);
            if (Keys_DefArcs_DefLinkId_ArcRole.TryGetValue(hash, out _definitionArcsHashValue))
            {
                if (!_definitionArcsHashValue.Contains(definitionArcIndex))
                    _definitionArcsHashValue.Add(definitionArcIndex);
            }
            else
            {
                Keys_DefArcs_DefLinkId_ArcRole.Add(hash, new List<int>() { definitionArcIndex });
            }
        }

        private void SetDefinitionArcsHasContextElemnt(int definitionArcIndex, int definitionLink_Id)
        {
            List<int> _definitionArcsHashValue;
            // Buckets are keyed by link id alone, so each lists that link's contextElement arcs in
            // document order.
            int hash = HashCodeGenerator.GetHashFromInt(definitionLink_Id);
            if (Keys_DefArcs_DefLinkId_ContextElement.TryGetValue(hash, out _definitionArcsHashValue))
            {
                if (!_definitionArcsHashValue.Contains(definitionArcIndex))
                    _definitionArcsHashValue.Add(definitionArcIndex);
            }
            else
            {
                Keys_DefArcs_DefLinkId_ContextElement.Add(hash, new List<int>() { definitionArcIndex });
            }
        }

        private void SetLocatorsSearchKeys(int locatorIndex, Locator locator, int definitionLink_Id)
        {
            // Each locator goes into two tables: by (link id, label) for exact label lookups, and
            // by link id alone for the href-suffix scans.
            int hash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, locator.Label);
            List<int> _locatorHashValue;
            if (Keys_Locs_DefLinkId_Label.TryGetValue(hash, out _locatorHashValue))
            {
                if (!_locatorHashValue.Contains(locatorIndex))
                    _locatorHashValue.Add(locatorIndex);
            }
            else
            {
                Keys_Locs_DefLinkId_Label.Add(hash, new List<int>() { locatorIndex });
            }
            _locatorHashValue = null;
            hash = HashCodeGenerator.GetHashFromInt(definitionLink_Id);
            if (Keys_Locs_DefLinkId.TryGetValue(hash, out _locatorHashValue))
            {
                if (!_locatorHashValue.Contains(locatorIndex))
                    _locatorHashValue.Add(locatorIndex);
            }
            else
            {
                Keys_Locs_DefLinkId.Add(hash, new List<int>() { locatorIndex });
            }
        }

        private void SetRoleRefsSearchKeys(int roleRefIndex, RoleRef roleRef)
        {
            // Keyed by roleURI hash only; roleRefs with equal URIs share a bucket and FindRoleRef
            // returns the first of them.
            int hash = HashCodeGenerator.GetHashFromString(roleRef.RoleURI);
            List<int> _roleRefHashValue;
            if (Keys_RoleRefs_RoleURI.TryGetValue(hash, out _roleRefHashValue))
            {
                if (!_roleRefHashValue.Contains(roleRefIndex))
                    _roleRefHashValue.Add(roleRefIndex);
            }
            else
            {
                Keys_RoleRefs_RoleURI.Add(hash, new List<int>() { roleRefIndex });
            }
        }

        #endregion

        /// <summary>
        /// Called only for roleRefs directly under the linkbase; attributes are matched by local
        /// name ignoring case.
        /// </summary>
        private void FillRoleRefs(XmlTextReader reader)
        {
            RoleRef roleRef = new RoleRef();
            int index = _roleRefs.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "roleURI", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.RoleURI = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    roleRef.Href = reader.Value;
                }
            }
            _roleRefs.Add(index, roleRef);
            SetRoleRefsSearchKeys(index, roleRef);
        }

        private void FillLocators(XmlTextReader reader)
        {
            Locator roleLocator = new Locator();
            int index = _locators.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    roleLocator.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    roleLocator.Href = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "label", StringComparison.OrdinalIgnoreCase))
                {
                    roleLocator.Label = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "title", StringComparison.OrdinalIgnoreCase))
                {
                    roleLocator.Title = reader.Value;
                }
            }
            // Parent_Id ties the locator to the current definitionLink so lookups scoped by link
            // id find it.
            roleLocator.Parent_Id = _currentDefinitionLink_Id;
            _locators.Add(index, roleLocator);
            SetLocatorsSearchKeys(index, roleLocator, _currentDefinitionLink_Id);
        }

        /// <summary>
        /// Empties every dictionary and lookup table and resets the link id and re-init flag,
        /// leaving the instance as constructed apart from the path it keeps.
        /// </summary>
        private void ReInitMembers()
        {
            Keys_DefArcs_DefLinkId_Type_ArcRole.Clear();
            Keys_DefArcs_DefLinkId_From_ArcRole.Clear();
            Keys_DefArcs_DefLinkId_ArcRole.Clear();
            Keys_DefArcs_DefLinkId_ContextElement.Clear();
            Keys_Locs_DefLinkId_Label.Clear();
            Keys_Locs_DefLinkId.Clear();
            Keys_RoleRefs_RoleURI.Clear();
            _definitionLinks.Clear();
            _definitionArcs.Clear();
            _locators.Clear();
            _roleRefs.Clear();
            _currentDefinitionLink_Id = 0;
            _needReInit = false;
        }

        /// <summary>
        /// Only clears collected data; the path is kept, so the instance can still be read again
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            ReInitMembers();
        }
        #endregion
    }
}
