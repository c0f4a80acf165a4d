/*
 * Parses an XBRL definition linkbase file into a DefinitonLinkbaseBO that lists, for each usable
 * definition link, its hypercubes with their dimensions, domain trees and primary element trees,
 * and its default dimensions. Work happens in two stages: FillMembers streams the XML once and
 * stores every definitionLink, definitionArc, loc and roleRef in its own dictionary under a
 * sequential integer id, while filing those ids in hash-keyed indexes by link id, label, from,
 * type and arcrole. BuildDefinitionLinkbaseObject then walks the stored links, takes candidate ids
 * from the indexes, rechecks them by real value through the Find and Check helpers, and builds the
 * object tree, recursing along domain-member arcs. ReadDefinitionLinkbase runs both stages in that
 * order, and ReInitMembers empties every table between reads and on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using TaxonomyReader.Model.XmlObject;
using TaxonomyReader.Hash;
using TaxonomyReader.Helper;

namespace TaxonomyReader.Controller
{
    #region << private DefinitonLinkbaseXmlReader >>
    /// <summary>
    /// This class parses Definition Linkbase XML-File and fill 
    /// properties: DefintionLink, DefinitionArc, Locator чтобы 
    /// получить затем информацию о HyperCubes, Dimensions and Domains (DefinitonLinkbaseBO)
    /// так же класс содержит в себе хэш-таблицы для ускорения поиска данных
    /// при формировании DefinitonLinkbaseBO
    /// </summary>
    internal class DefinitonLinkbaseXmlReader : LinkbaseXmlReaderBase, IDisposable
    {
        #region << Consts >>

        /// <summary>
        /// XBRL Dimensions arcrole URIs, compared ordinally with each arc's arcrole attribute; they
        /// decide whether a relationship is read as hypercube-to-dimension, dimension-to-domain,
        /// domain-to-member or dimension-to-default.
        /// </summary>
        private const string ARC_ROLE_HYPERCUBE_DIMENSION_STRING = @"http://xbrl.org/int/dim/arcrole/hypercube-dimension"; //all
        private const string ARC_ROLE_DIMENSION_DOMAIN_STRING = @"http://xbrl.org/int/dim/arcrole/dimension-domain";       //dimension
        private const string ARC_ROLE_DOMAIN_MEMBER_STRING = @"http://xbrl.org/int/dim/arcrole/domain-member";             //domain
        private const string ARC_ROLE_DIMENSION_DEFAULT_STRING = @"http://xbrl.org/int/dim/arcrole/dimension-default";    //default
        /// <summary>
        /// Compared with an arc's type attribute when arcs are looked up in the index keyed on link
        /// id, type and arcrole, so only arcs whose type attribute is exactly this value are picked
        /// up there.
        /// </summary>
        private const string TYPE_DA_ARC_STRING = @"arc"; //by default for Definition (definitionArcs)

        #endregion << Consts >> 

        #region << Methods >>

        /// <summary>
        /// False before the first read. Once set, each later ReadDefinitionLinkbase call clears all
        /// tables first, so the same file's links, arcs and locators are not stored a second time
        /// under new ids.
        /// </summary>
        private bool _needReInit = false;
        /// <summary>
        /// This method reads Definition Linkbase
        /// </summary>
        /// <returns>DefinitonLinkbaseBO</returns>
        internal DefinitonLinkbaseBO ReadDefinitionLinkbase()
        {
            // On the first call the tables are already empty and nothing is cleared. ReInitMembers
            // sets the flag back to false, which is why it is set to true only after that call;
            // the order on this line keeps every later read clearing first.
            if (_needReInit) ReInitMembers(); _needReInit = true;
            // Parsing must finish before building, because the build step reads only the
            // dictionaries and indexes that FillMembers fills.
            FillMembers(); return BuildDefinitionLinkbaseObject();
        }
        /// <summary>
        /// Ищу Locator
        /// </summary>
        /// <param name="locatorIds"></param>
        /// <param name="definitionLinkId"></param>
        /// <param name="label"></param>
        /// <returns>Locator</returns>
        private Locator FindLocator(List<int> locatorIds, int definitionLinkId, string label)
        {
            // Returns the first candidate locator that belongs to the given definition link and
            // whose label matches exactly, or null when none does or the id list is empty. The ids
            // come from a hash bucket that may hold locators with other labels or links, so both
            // values are checked again here.
            Locator result = null; //... для итератора
            for (int i = 0; i < locatorIds.Count; i++)
            {
                // The candidate is overwritten on each pass; setting it back to null on a mismatch
                // keeps a non-matching last candidate from being returned when the loop ends.
                result = _locators[locatorIds[i]]; //all DefinitionLink locators with id
                if (result.Parent_Id.Equals(definitionLinkId) && string.Equals(result.Label, label, StringComparison.Ordinal))
                    break; //found needed locator, exit from loop
                else result = null; //need to find another, set result == null
            }
            return result;
        }
        /// <summary>
        /// Ищу RoleRef
        /// </summary>
        /// <param name="roleRefIds"></param>
        /// <param name="roleURI"></param>
        /// <returns></returns>
        private RoleRef FindRoleRef(List<int> roleRefIds, string roleURI)
        {
            // Same pattern for roleRefs: the first one whose roleURI matches exactly, otherwise
            // null. RoleRefs are not tied to a definition link, so only the URI is compared.
            RoleRef result = null; //... для итератора
            for (int i = 0; i < roleRefIds.Count; i++)
            {
                result = _roleRefs[roleRefIds[i]]; //all RoleRefs with id
                if (string.Equals(result.RoleURI, roleURI, StringComparison.Ordinal))
                    break; //found needed roleRef, exit from loop
                else result = null; //need to find another, set result == null
            }
            return result;
        }
        /// <summary>
        /// Ищу Locator, чей Href похож на Href_Like...
        /// </summary>
        /// <param name="locatorIds"></param>
        /// <param name="definitionLinkId"></param>
        /// <param name="href"></param>
        /// <returns>List of Locator</returns>
        private List<Locator> FindLocators_LikeHref(List<int> locatorIds, int definitionLinkId, string href)
        {
            // Collects every locator of the link whose Href ends with the given href, so locators
            // that point at the same target through different prefixes all match. Example: for
            // "x.xsd#A", the Hrefs "../x.xsd#A" and "x.xsd#A" both match while "x.xsd#AB" does
            // not. The match is ordinal and case-sensitive, and the result is an empty list when
            // nothing matches.
            List<Locator> result = new List<Locator>(); //... для итератора
            foreach (int id in locatorIds)
            {
                Locator loc = _locators[id];
                if (loc.Parent_Id.Equals(definitionLinkId) && loc.Href.EndsWith(href, StringComparison.Ordinal))
                    result.Add(loc);
            }
            return result;
        }
        /// <summary>
        /// Ищу DefinitionArc в указанном definitionLinkId by from and by ArcRole
        /// </summary>
        /// <param name="defAcrsIds"></param>
        /// <param name="definitionLinkId"></param>
        /// <param name="from"></param>
        /// <param name="arcRole"></param>
        /// <returns></returns>
        private List<DefinitionArc> FindDefinitionArcs(List<int> defAcrsIds, int definitionLinkId, string from, string arcRole)
        {
            // Returns the arc objects, not their ids, of the given link whose from label and
            // arcrole both match exactly; the recursive domain and element fillers use it because
            // they read the arc fields directly.
            List<DefinitionArc> result = new List<DefinitionArc>(); //... для итератора
            foreach (int id in defAcrsIds)
            {
                DefinitionArc defAcr = _definitionArcs[id];
                if (defAcr.DefinitionLink_Id.Equals(definitionLinkId) && string.Equals(defAcr.From, from, StringComparison.Ordinal) && string.Equals(defAcr.ArcRole, arcRole, StringComparison.Ordinal))
                    result.Add(defAcr);
            }
            return result;
        }
        /// <summary>
        /// Фильтр для DefinitionArc for type and arcrole in defaclLink
        /// </summary>
        /// <param name="defAcrsIds"></param>
        /// <param name="definitionLinkId"></param>
        /// <param name="type"></param>
        /// <param name="arcRole"></param>
        /// <returns></returns>
        private List<int> CheckDefinitionArcId_TypeArcRole(List<int> defAcrsIds, int definitionLinkId, string type, string arcRole)
        {
            // Narrows candidate ids to arcs in the link with exactly the given type and arcrole,
            // and returns ids, not arcs, because DefineCube and GetDimensions look the arcs up
            // again by id.
            List<int> result = new List<int>(); //... для итератора
            foreach (int ind in defAcrsIds)
            {
                DefinitionArc defAcr = _definitionArcs[ind];
                if (defAcr.DefinitionLink_Id.Equals(definitionLinkId)
                    && string.Equals(defAcr.Type, type, StringComparison.Ordinal)
                    && string.Equals(defAcr.ArcRole, arcRole, StringComparison.Ordinal))
                    result.Add(ind);
            }
            return result;
        }
        /// <summary>
        /// Фильтр для DefinitionArc
        /// </summary>
        /// <param name="defAcrsIds"></param>
        /// <param name="definitionLinkId"></param>
        /// <param name="from"></param>
        /// <param name="arcRole"></param>
        /// <returns></returns>
        private List<int> CheckDefinitionArcId_FromArcRole(List<int> defAcrsIds, int definitionLinkId, string from, string arcRole)
        {
            // Same narrowing but on the from label instead of the type; the builder uses it to
            // gather hypercube-dimension arcs that start at any locator of a hypercube.
            List<int> result = new List<int>(); //... для итератора
            foreach (int ind in defAcrsIds)
            {
                DefinitionArc defAcr = _definitionArcs[ind];
                if (defAcr.DefinitionLink_Id.Equals(definitionLinkId)
                    && string.Equals(defAcr.From, from, StringComparison.Ordinal)
                    && string.Equals(defAcr.ArcRole, arcRole, StringComparison.Ordinal))
                    result.Add(ind);
            }
            return result;
        }
        /// <summary>
        /// Заполняет DefinitonLinkbaseBO
        /// </summary>
        /// <returns></returns>
        private DefinitonLinkbaseBO BuildDefinitionLinkbaseObject()
        {
            // DefintionLinks starts as an empty list, so a file with no usable links still gives
            // an object whose list is empty rather than null.
            DefinitonLinkbaseBO result = new DefinitonLinkbaseBO() { DefintionLinks = new List<DefinitionLinkBO>() };
            // Href keeps only the text after the last backslash, e.g. "C:\tax\abc_def.xml" gives
            // "abc_def.xml"; a path with no backslash is kept whole.
            string[] parts = _definitionLinkPath.Split('\\');
            result.Href = parts[parts.Length - 1];
            if (_definitionLinks.Count > 0)
            {
                Int32 roleHash; RoleRef roleRef = null;
                foreach (int defLinkkey in _definitionLinks.Keys)
                {
                    // The dictionary key is the link id that every arc and locator read inside
                    // this link carries, so it is the value all index hashes below are built from.
                    DefinitionLink defLink = _definitionLinks[defLinkkey]; //current
                    roleHash = HashCodeGenerator.GetHashFromString(defLink.Role);
                    // The roleRef is looked up by a hash of the link's role and then by exact
                    // roleURI.
                    roleRef = FindRoleRef(base.GetFilteredIds(this.Keys_RoleRefs_RoleURI, roleHash), defLink.Role);
                    // A link is kept only when its role is declared by a roleRef in this file or
                    // equals ROLE_REF_DEFAULT_STRING; links with any other role produce no entry
                    // at all, not even an empty one.
                    if (roleRef != null || string.Equals(defLink.Role, ROLE_REF_DEFAULT_STRING, StringComparison.Ordinal))
                    {
                        // For a default-role link without a matching roleRef, Href is null.
                        DefinitionLinkBO defLinkBO = new DefinitionLinkBO() { ExtendedLinkRole = defLink.Role, Href = roleRef != null ? roleRef.Href : null };
                        List<HyperCubeBO> hypercubes = new List<HyperCubeBO>();
                        /*заполняем HyperCubeBO_s*/
                        roleHash = HashCodeGenerator.GetHashFromInt(defLinkkey);
                        // The index keyed on link id alone holds only arcs that carried a
                        // non-empty contextElement attribute. Whether this link has any such arcs
                        // chooses between the two strategies below.
                        List<int> ids; List<int> arcIds = GetFilteredIds(this.Keys_DefArcs_DefLinkId_ContextElement, roleHash);
                        // Without contextElement arcs one cube is synthesized whose TargetRole is
                        // the link role. The code then tries hypercube-dimension arcs, then
                        // dimension-domain arcs, then domain-member arcs, and uses the first kind
                        // found; every path here adds exactly one cube, even when all three lists
                        // are empty.
                        if (arcIds.Count == 0)
                        {
                            HyperCubeBO hcbDomain = new HyperCubeBO() { TargetRole = defLinkBO.ExtendedLinkRole };
                            roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, TYPE_DA_ARC_STRING, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                            // Candidates come from the link+type+arcrole bucket and are rechecked
                            // for link id, type and arcrole.
                            arcIds = CheckDefinitionArcId_TypeArcRole(GetFilteredIds(this.Keys_DefArcs_DefLinkId_Type_ArcRole, roleHash), defLinkkey, TYPE_DA_ARC_STRING, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                            if (arcIds.Count == 0)
                            {
                                roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, TYPE_DA_ARC_STRING, ARC_ROLE_DIMENSION_DOMAIN_STRING);
                                arcIds = CheckDefinitionArcId_TypeArcRole(GetFilteredIds(this.Keys_DefArcs_DefLinkId_Type_ArcRole, roleHash), defLinkkey, TYPE_DA_ARC_STRING, ARC_ROLE_DIMENSION_DOMAIN_STRING);
                                if (arcIds.Count > 0)
                                {
                                    // Only the first dimension-domain arc's from label becomes the
                                    // dimension; FillDomainsForDimension then gathers all
                                    // dimension-domain arcs from that label. This cube skips
                                    // DefineCube, so it gets no primary element tree.
                                    HycDimension dim = new HycDimension() { Dimension_Label = _definitionArcs[arcIds[0]].From };
                                    FillDomainsForDimension(defLinkkey, dim);
                                    hcbDomain.Dimensions = new List<HycDimension>() { dim };
                                    hypercubes.Add(hcbDomain);
                                }
                                else
                                {
                                    roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, TYPE_DA_ARC_STRING, ARC_ROLE_DOMAIN_MEMBER_STRING);
                                    arcIds = CheckDefinitionArcId_TypeArcRole(GetFilteredIds(this.Keys_DefArcs_DefLinkId_Type_ArcRole, roleHash), defLinkkey, TYPE_DA_ARC_STRING, ARC_ROLE_DOMAIN_MEMBER_STRING);
                                    // With only domain-member arcs, or none, the cube still goes
                                    // through DefineCube; GetDimensions then reads each arc's to
                                    // label as a dimension, and an empty id list gives a cube with
                                    // an empty dimension list.
                                    DefineCube(defLinkkey, hypercubes, hcbDomain, arcIds);
                                }
                            }
                            else
                            {
                                // Hypercube-dimension arcs: each one's to label becomes a
                                // dimension of the synthesized cube.
                                DefineCube(defLinkkey, hypercubes, hcbDomain, arcIds);
                            }
                        }
                        else if (arcIds.Count > 0)
                        {
                            // Each contextElement arc links a primary item (from) to a hypercube
                            // (to); each non-prohibited one can yield its own cube.
                            foreach (int ind in arcIds)
                            {
                                DefinitionArc da = _definitionArcs[ind];
                                // Arcs whose use equals ARC_USE_PROHOBIT_STRING are skipped here,
                                // as in every other builder in this class.
                                if (!string.Equals(da.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                                {
                                    HyperCubeBO hrb = new HyperCubeBO() { HypercubeDefinedOn = da.From };
                                    roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, da.From);
                                    // If the primary item's locator is missing,
                                    // HypercubeDefinedOnHref stays unset but the cube can still be
                                    // built.
                                    Locator loc = FindLocator(GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash), defLinkkey, da.From);
                                    if (loc != null)
                                    {
                                        hrb.HypercubeDefinedOnHref = GetHref(loc.Href);
                                    }
                                    roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, da.To);
                                    loc = FindLocator(GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash), defLinkkey, da.To);
                                    // A cube is built only when the hypercube's own locator is
                                    // found; otherwise this arc adds nothing.
                                    if (loc != null)
                                    {
                                        /*hypercube label*/
                                        hrb.Hypercube_Label = da.To;
                                        hrb.TargetRoleRef = da.TargetRole;
                                        hrb.Hypercube_Href = GetHref(loc.Href);
                                        hrb.Hypercube_Title = loc.Title;
                                        /*need to convert to enum*/ ContextElement cntElement;
                                        // The contextElement text is matched by name against the
                                        // ContextElement enum, case-sensitively since no
                                        // ignoreCase flag is passed; on failure the property keeps
                                        // its default value.
                                        if (Enum.TryParse(da.ContextElement, out cntElement))
                                        {
                                            hrb.ContextElement = cntElement;
                                        }
                                        hrb.ArcRole = (ArcRole)EnumExtensions.GetEnumValue(da.ArcRole, typeof(ArcRole));
                                        /*locators */
                                        roleHash = HashCodeGenerator.GetHashFromInt(defLinkkey);
                                        // Every locator of the link whose Href ends with the
                                        // hypercube's href is collected, because several locators
                                        // with different labels can point at the same hypercube
                                        // and its dimension arcs may start from any of them.
                                        List<Locator> hypCubDimensionLocs = FindLocators_LikeHref(GetFilteredIds(this.Keys_Locs_DefLinkId, roleHash), defLinkkey, hrb.Hypercube_Href);
                                        /*hypercube dimensions*/
                                        if (hypCubDimensionLocs.Count > 0)
                                        {
                                            // Arc ids are gathered across all those locators; the
                                            // Contains check keeps an id returned for more than
                                            // one locator, as when two locators share a label,
                                            // from being listed twice.
                                            List<int> dimensionIndexes = new List<int>();
                                            foreach (Locator hypLoc in hypCubDimensionLocs)
                                            {
                                                roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, hypLoc.Label, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                                                ids = CheckDefinitionArcId_FromArcRole(GetFilteredIds(this.Keys_DefArcs_DefLinkId_From_ArcRole, roleHash), defLinkkey, hypLoc.Label, ARC_ROLE_HYPERCUBE_DIMENSION_STRING);
                                                if (ids.Count > 0)
                                                {
                                                    for (int i = 0; i < ids.Count; i++)
                                                    {
                                                        if (!dimensionIndexes.Contains(ids[i]))
                                                            dimensionIndexes.Add(ids[i]);
                                                    }
                                                }
                                            }
                                            // DefineCube is reached only when at least one
                                            // matching locator was found; with none, the cube is
                                            // dropped. An empty id list still adds the cube, with
                                            // no dimensions.
                                            DefineCube(defLinkkey, hypercubes, hrb, dimensionIndexes);
                                        }
                                    }
                                }
                            }
                        }
                        // Assigned even when empty, so HyperCubes is never null for a kept link.
                        defLinkBO.HyperCubes = hypercubes;
                        /*
                         * now, when cube are defined completly
                         * we can fill default dimensions of DefinitionLink
                        */
                        roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, ARC_ROLE_DIMENSION_DEFAULT_STRING);
                        // Dimension-default arcs are taken straight from the bucket keyed on link
                        // id and arcrole.
                        ids = GetFilteredIds(this.Keys_DefArcs_DefLinkId_ArcRole, roleHash);
                        if (ids.Count > 0)
                        {
                            // DefaultDimensions stays null when the link has no dimension-default
                            // arcs, but becomes an empty list when all of them are prohibited.
                            if (defLinkBO.DefaultDimensions == null)
                            {
                                defLinkBO.DefaultDimensions = new List<HycDimension>();
                            }
                            foreach (int ind in ids)
                            {
                                DefinitionArc da = _definitionArcs[ind];
                                if (!string.Equals(da.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                                {
                                    // The from label is the dimension and the to label its default
                                    // domain, so each arc yields one dimension holding exactly one
                                    // domain.
                                    HycDimension dmn = new HycDimension() { Dimension_Label = da.From };
                                    roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, da.From);
                                    List<int> locIds = GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash);
                                    if (locIds.Count > 0)
                                    {
                                        // The first locator id under the link+label hash is used
                                        // directly, without the label recheck FindLocator
                                        // performs.
                                        Locator loc = _locators[locIds[0]];
                                        dmn.Href = GetHref(loc.Href);
                                        dmn.Dimension_Title = loc.Title;
                                    }
                                    HycDomain domain = new HycDomain() { Domain_Label = da.To };
                                    roleHash = HashCodeGenerator.GetHashFromComplex(defLinkkey, da.To);
                                    locIds = GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash);
                                    if (locIds.Count > 0)
                                    {
                                        Locator loc = _locators[locIds[0]];
                                        // Initial_Domain_Href keeps the raw locator href while
                                        // Href holds the value returned by GetHref.
                                        domain.Initial_Domain_Href = loc.Href;
                                        domain.Href = GetHref(loc.Href);
                                        domain.Domain_Title = loc.Title;
                                    }
                                    dmn.Domains = new List<HycDomain>() { domain };
                                    defLinkBO.DefaultDimensions.Add(dmn);
                                }
                            }
                        }
                        // The link is added whether or not any cube or default dimension was found
                        // for it.
                        result.DefintionLinks.Add(defLinkBO);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Методя заполняет HyperCubeBO
        /// </summary>
        /// <param name="hypercubes"></param>
        /// <param name="hyperCubeBO"></param>
        /// <param name="definitionLinkId"></param>
        /// <param name="defArcIndexes"></param>
        private void DefineCube(int definitionLinkId, List<HyperCubeBO> hypercubes, HyperCubeBO hyperCubeBO, List<int> defArcIndexes)
        {
            // Dimensions are filled first, then the primary element tree, then the cube is
            // appended to the caller's list, so the cube is added even when it ends with no
            // dimensions and no primary element.
            hyperCubeBO.Dimensions = GetDimensions(definitionLinkId, defArcIndexes);
            FillHycPrimaryElement(definitionLinkId, hyperCubeBO);
            hypercubes.Add(hyperCubeBO);
        }
        /// <summary>
        /// Заполняет HyperCubeBO.HycPrimElement
        /// </summary>
        /// <param name="definitionLinkId"></param>
        /// <param name="hyperCubeBO"></param>
        private void FillHycPrimaryElement(int definitionLinkId, HyperCubeBO hyperCubeBO)
        {
            // The primary element is found by the cube's HypercubeDefinedOn label; when no locator
            // matches, HycPrimElement stays unset and no element tree is built.
            int roleHash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, hyperCubeBO.HypercubeDefinedOn);
            /*primary element in hypercube*/
            Locator loc = FindLocator(GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash), definitionLinkId, hyperCubeBO.HypercubeDefinedOn);
            if (loc != null)
            {
                HycElement hycPrimElement = new HycElement() { Id_Label = hyperCubeBO.HypercubeDefinedOn, Href = GetHref(loc.Href), Id_Title = loc.Title };
                hyperCubeBO.HycPrimElement = hycPrimElement;
                // The root element's children are filled recursively along domain-member arcs.
                FillHycElements(definitionLinkId, hycPrimElement);
            }
        }
        /// <summary>
        /// Рекурсивный метод для заполнения HycPrimaryElement
        /// (HyperCubeBO.HycPrimElement).Children
        /// </summary>
        /// <param name="definitionLinkId"></param>
        /// <param name="hycPrimeElement"></param>
        private void FillHycElements(int definitionLinkId, HycElement hycPrimeElement)
        {
            // Children is created even for leaves, so every element reached here ends with a
            // non-null, possibly empty, list.
            if (hycPrimeElement.Children == null)
                hycPrimeElement.Children = new List<HycElement>();
            int roleHash = HashCodeGenerator.GetHashFromInt(definitionLinkId);
            // Searching by Href rather than label lets the tree follow domain-member arcs from
            // every locator pointing at the same concept, since one element can appear under
            // several labels in a link. The suffix compared is the GetHref form stored in Href.
            List<Locator> locs = FindLocators_LikeHref(GetFilteredIds(this.Keys_Locs_DefLinkId, roleHash), definitionLinkId, hycPrimeElement.Href);
            if (locs.Count > 0)
            {
                foreach (Locator loc in locs)
                {
                    roleHash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, loc.Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
                    // Each matching locator's outgoing domain-member arcs become children; a
                    // target whose locator is missing is skipped together with everything below
                    // it.
                    List<DefinitionArc> defArcs = FindDefinitionArcs(GetFilteredIds(this.Keys_DefArcs_DefLinkId_From_ArcRole, roleHash), definitionLinkId, loc.Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
                    if (defArcs.Count > 0)
                    {
                        foreach (DefinitionArc da in defArcs)
                        {
                            if (!string.Equals(da.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                            {
                                roleHash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, da.To);
                                Locator loc2 = FindLocator(GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash), definitionLinkId, da.To);
                                if (loc2 != null)
                                {
                                    // Use is copied from the arc; because prohibited arcs were
                                    // filtered out, it holds some other use value or null when the
                                    // attribute was absent.
                                    HycElement child =
                                        new HycElement()
                                        {
                                            Id_Label = da.To,
                                            Href = GetHref(loc2.Href),
                                            Id_Title = loc2.Title,
                                            Use = da.Use
                                        };
                                    double order;
                                    // The value is first parsed with the invariant culture. If
                                    // that fails, the dot is swapped for a comma and the parse is
                                    // tried again with the current culture. When both parses fail,
                                    // Order keeps its default value. A null Order would throw on
                                    // Replace.
                                    if (!double.TryParse(da.Order, NumberStyles.Float, CultureInfo.InvariantCulture, out order))
                                    {
                                        if (double.TryParse(da.Order.Replace('.', ','), out order))
                                        {
                                            child.Order = order;
                                        }
                                    }
                                    else
                                    {
                                        child.Order = order;
                                    }
                                    // The child is attached before recursing, so the tree is
                                    // filled depth-first in the order the arcs are listed.
                                    hycPrimeElement.Children.Add(child);
                                    FillHycElements(definitionLinkId, child);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Возвращает список размерностей Dimensions for definitionLinkId
        /// </summary>
        /// <param name="definitionLinkId"></param>
        /// <param name="defArcIndexes"></param>
        /// <returns></returns>
        private List<HycDimension> GetDimensions(int definitionLinkId, List<int> defArcIndexes)
        {
            // Returns an empty list for empty input; each dimension comes from an arc's to label.
            List<HycDimension> result = new List<HycDimension>();
            if (defArcIndexes.Count > 0)
            {
                foreach (int ind in defArcIndexes)
                {
                    DefinitionArc defArc = _definitionArcs[ind];
                    // Arcs of other links are ignored, since the ids may come from hash buckets
                    // that mix links.
                    if (defArc.DefinitionLink_Id.Equals(definitionLinkId))
                    {
                        if (!string.Equals(defArc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                        {
                            int roleHash = HashCodeGenerator.GetHashFromComplex(defArc.DefinitionLink_Id, defArc.To);
                            Locator loc = FindLocator(GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash), definitionLinkId, defArc.To);
                            if (loc != null)
                            {
                                // ArcRole is set to Hypercube_Dimension here whichever arcrole the
                                // source arc had.
                                HycDimension dimension =
                                    new HycDimension()
                                    {
                                        TargetRoleRef = defArc.TargetRole,
                                        Dimension_Label = defArc.To,
                                        Href = GetHref(loc.Href),
                                        Initial_Dimension_Href = loc.Href,
                                        Dimension_Title = loc.Title,
                                        ArcRole = ArcRole.Hypercube_Dimension
                                    };
                                // Domains are filled before the dimension is added to the result.
                                FillDomainsForDimension(defArc.DefinitionLink_Id, dimension);
                                result.Add(dimension);
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Заполняет HycDimension.Domains for specified definitionLinkId
        /// </summary>
        /// <param name="definitionLinkId"></param>
        /// <param name="hycDimension"></param>
        private void FillDomainsForDimension(int definitionLinkId, HycDimension hycDimension)
        {
            // Created up front so a dimension without dimension-domain arcs ends with an empty
            // Domains list, not null.
            if (hycDimension.Domains == null)
                hycDimension.Domains = new List<HycDomain>();
            int roleHash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, hycDimension.Dimension_Label, ARC_ROLE_DIMENSION_DOMAIN_STRING);
            // Dimension-domain arcs starting at the dimension's label are looked up; each found
            // domain becomes the root of its own domain-member subtree.
            List<DefinitionArc> arcs = FindDefinitionArcs(GetFilteredIds(this.Keys_DefArcs_DefLinkId_From_ArcRole, roleHash), definitionLinkId, hycDimension.Dimension_Label, ARC_ROLE_DIMENSION_DOMAIN_STRING);
            if (arcs.Count > 0)
            {
                HycDomain domain = null;
                foreach (DefinitionArc arc in arcs)
                {
                    if (!string.Equals(arc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                    {
                        roleHash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, arc.To);
                        Locator loc = FindLocator(GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash), definitionLinkId, arc.To);
                        if (loc != null)
                        {
                            domain =
                                new HycDomain()
                                {
                                    ArcRole = ArcRole.Dimension_Domain,
                                    Domain_Label = arc.To,
                                    Initial_Domain_Href = loc.Href,
                                    Href = GetHref(loc.Href),
                                    Domain_Title = loc.Title
                                };
                            hycDimension.Domains.Add(domain);
                            // The domain is added first and then its members are filled
                            // recursively.
                            FillHycDomains(definitionLinkId, domain);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Рекурсивный метод для заполнения domains
        /// </summary>
        /// <param name="definitionLinkId"></param>
        /// <param name="hycDomain"></param>
        private void FillHycDomains(int definitionLinkId, HycDomain hycDomain)
        {
            // Created up front so leaf domains have an empty, non-null ChildDomains list.
            if (hycDomain.ChildDomains == null)
                hycDomain.ChildDomains = new List<HycDomain>();
            int roleHash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, hycDomain.Domain_Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
            // Only arcs from this exact label are followed, unlike FillHycElements, which also
            // follows other locators with the same href.
            List<DefinitionArc> arcs = FindDefinitionArcs(GetFilteredIds(this.Keys_DefArcs_DefLinkId_From_ArcRole, roleHash), definitionLinkId, hycDomain.Domain_Label, ARC_ROLE_DOMAIN_MEMBER_STRING);
            if (arcs.Count > 0)
            {
                HycDomain domain = null;
                foreach (DefinitionArc arc in arcs)
                {
                    if (!string.Equals(arc.Use, ARC_USE_PROHOBIT_STRING, StringComparison.Ordinal))
                    {
                        roleHash = HashCodeGenerator.GetHashFromComplex(definitionLinkId, arc.To);
                        Locator loc = FindLocator(GetFilteredIds(this.Keys_Locs_DefLinkId_Label, roleHash), definitionLinkId, arc.To);
                        if (loc != null)
                        {
                            domain =
                                new HycDomain()
                                {
                                    ArcRole = ArcRole.Domain_Member,
                                    Domain_Label = arc.To,
                                    Initial_Domain_Href = loc.Href,
                                    Href = GetHref(loc.Href),
                                    Domain_Title = loc.Title
                                };
                            hycDomain.ChildDomains.Add(domain);
                            // Recurses into the new child before moving to the next arc, so
                            // members are filled depth-first.
                            FillHycDomains(definitionLinkId, domain);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Parsing
        /// </summary>
        private void FillMembers()
        {
            // currentPath holds the qualified names of open non-empty elements, so Peek yields the
            // parent of the element being read. A definitionArc or loc is stored only when that
            // parent name ends with "definitionLink", and a definitionLink or roleRef only when it
            // ends with "linkbase"; EndsWith lets prefixed names such as "link:linkbase" match.
            Stack<string> currentPath = new Stack<string>();
            string pathVal = string.Empty;
            using (XmlTextReader linkbaseReader = new XmlTextReader(_definitionLinkPath))
            {
                // With no XmlResolver, external resources such as DTDs referenced by the file are
                // not resolved.
                linkbaseReader.XmlResolver = null;
                while (linkbaseReader.Read())
                {
                    if (linkbaseReader.NodeType.Equals(XmlNodeType.Element))
                    {
                        // Names are compared on the local name, case-insensitively, so the
                        // namespace prefix plays no part.
                        if (string.Equals(linkbaseReader.LocalName, @"definitionLink", StringComparison.OrdinalIgnoreCase)) //definitionLink
                        {
                            pathVal = currentPath.Peek();
                            // An empty definitionLink is not recorded, so it gets no id.
                            if (pathVal.EndsWith(@"linkbase", StringComparison.OrdinalIgnoreCase) && (!linkbaseReader.IsEmptyElement))
                                FillDefinitionLinks(linkbaseReader);
                        }
                        else if (string.Equals(linkbaseReader.LocalName, @"definitionArc", StringComparison.OrdinalIgnoreCase)) //definitionArc
                        {
                            pathVal = currentPath.Peek();
                            if (pathVal.EndsWith(@"definitionLink", StringComparison.OrdinalIgnoreCase))
                                FillDefinitionArcs(linkbaseReader);
                        }
                        else if (string.Equals(linkbaseReader.LocalName, @"loc", StringComparison.OrdinalIgnoreCase)) //locator
                        {
                            pathVal = currentPath.Peek();
                            if (pathVal.EndsWith(@"definitionLink", StringComparison.OrdinalIgnoreCase))
                                FillLocators(linkbaseReader);
                        }
                        else if (string.Equals(linkbaseReader.LocalName, @"roleRef", StringComparison.OrdinalIgnoreCase)) //roleRef in url .../xxxxxx-2012-12-31_def.xml :: must be only one node, but...
                        {
                            pathVal = currentPath.Peek();
                            if (pathVal.EndsWith(@"linkbase", StringComparison.OrdinalIgnoreCase))
                                FillRoleRefs(linkbaseReader);
                        }
                        // The Fill methods leave the reader on the element's last attribute;
                        // MoveToElement puts it back on the element so the empty-element check and
                        // Name below refer to the element itself.
                        if (!linkbaseReader.NodeType.Equals(XmlNodeType.Element))
                            linkbaseReader.MoveToElement();
                        // Only non-empty elements are pushed, since an empty element produces no
                        // EndElement node that could pop it. Example: a self-closed loc is never
                        // pushed, while an opening definitionLink is pushed and popped at its
                        // matching end tag.
                        if (!linkbaseReader.MoveToContent().Equals(XmlNodeType.EndElement) && !linkbaseReader.IsEmptyElement)
                            currentPath.Push(linkbaseReader.Name);
                        continue;
                    }
                    else if (linkbaseReader.NodeType.Equals(XmlNodeType.EndElement))
                    {
                        pathVal = currentPath.Peek();
                        // Pops only when the end element's qualified name equals the top of the
                        // stack.
                        if (string.Equals(linkbaseReader.Name, pathVal, StringComparison.Ordinal))
                            currentPath.Pop();
                    }
                }
            }
        }
        /// <summary>
        /// Записывает DefinitionLink to Table
        /// </summary>
        private void FillDefinitionLinks(XmlTextReader reader)
        {
            // The new link's id equals the number of links stored so far, giving 0, 1, 2 in
            // document order. It stays current until the next definitionLink, so every arc and
            // locator read in between is tagged with it.
            this._currentDefinitionLink_Id = this._definitionLinks.Count;
            DefinitionLink defaultLink = new DefinitionLink();
            // Attributes are matched by local name, case-insensitively, so prefixed type and role
            // attributes are read and all others are ignored.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    defaultLink.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "role", StringComparison.OrdinalIgnoreCase))
                {
                    defaultLink.Role = reader.Value;
                }
            }
            this._definitionLinks.Add(this._currentDefinitionLink_Id, defaultLink);
        }
        /// <summary>
        /// Records DefinitionArc to Table and to Keys...
        /// </summary>
        /// <param name="reader"></param>
        private void FillDefinitionArcs(XmlTextReader reader)
        {
            DefinitionArc defaultArc = new DefinitionArc();
            // The arc's id is taken before the attribute loop because
            // SetDefinitionArcsHasContextElemnt files it while attributes are still being read,
            // before the arc is stored.
            int currentDefinitionArc_Id = this._definitionArcs.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "arcrole", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.ArcRole = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "from", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.From = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "to", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.To = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "title", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.Title = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "order", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.Order = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "contextelement", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.ContextElement = reader.Value;
                    // Only arcs with a non-empty contextElement enter the index that later decides
                    // whether a link has explicit primary-item-to-hypercube arcs.
                    if (!string.IsNullOrEmpty(defaultArc.ContextElement))
                        this.SetDefinitionArcsHasContextElemnt(currentDefinitionArc_Id, this._currentDefinitionLink_Id);
                }
                else if (string.Equals(reader.LocalName, "closed", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.Closed = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "targetRole", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.TargetRole = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "use", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.Use = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "priority", StringComparison.OrdinalIgnoreCase))
                {
                    defaultArc.Priority = reader.Value;
                }
            }
            // Ties the arc to the most recent definitionLink so the builder can filter by link.
            defaultArc.DefinitionLink_Id = this._currentDefinitionLink_Id;
            this._definitionArcs.Add(currentDefinitionArc_Id, defaultArc);
            // The arc is indexed only after it is stored, so every id in a bucket resolves in
            // _definitionArcs.
            this.SetDefinitionArcsSerachKeys(currentDefinitionArc_Id, defaultArc, this._currentDefinitionLink_Id);
        }
        /// <summary>
        /// Records Keys
        /// </summary>
        /// <param name="definitionArcIndex"></param>
        /// <param name="definitionArc"></param>
        /// <param name="definitionLink_Id"></param>
        private void SetDefinitionArcsSerachKeys(int definitionArcIndex, DefinitionArc definitionArc, int definitionLink_Id)
        {
            // Each arc is filed under three hashes, link+type+arcrole, link+from+arcrole and
            // link+arcrole, one for each lookup pattern the builder uses; since distinct values
            // may share a hash, readers recheck the real fields.
            Int32 roleHash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, definitionArc.Type, definitionArc.ArcRole);
            List<Int32> indexes;
            if (this.Keys_DefArcs_DefLinkId_Type_ArcRole.TryGetValue(roleHash, out indexes))
            {
                // The Contains guard keeps a bucket from listing the same arc id twice.
                if (!indexes.Contains(definitionArcIndex))
                    indexes.Add(definitionArcIndex);
            }
            else
            {
                this.Keys_DefArcs_DefLinkId_Type_ArcRole.Add(roleHash, new List<Int32>() { definitionArcIndex });
            }

            indexes = null;
            roleHash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, definitionArc.From, definitionArc.ArcRole);
            if (this.Keys_DefArcs_DefLinkId_From_ArcRole.TryGetValue(roleHash, out indexes))
            {
                if (!indexes.Contains(definitionArcIndex))
                    indexes.Add(definitionArcIndex);
            }
            else
            {
                this.Keys_DefArcs_DefLinkId_From_ArcRole.Add(roleHash, new List<Int32>() { definitionArcIndex });
            }

            indexes = null;
            roleHash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, definitionArc.ArcRole);
            if (this.Keys_DefArcs_DefLinkId_ArcRole.TryGetValue(roleHash, out indexes))
            {
                if (!indexes.Contains(definitionArcIndex))
                {
                    indexes.Add(definitionArcIndex);
                    return;
                }
            }
            else
            {
                this.Keys_DefArcs_DefLinkId_ArcRole.Add(roleHash, new List<Int32>() { definitionArcIndex });
            }
        }
        /// <summary>
        /// Files the arc under a hash of its link id alone in a separate index, so that bucket
        /// lists every arc of the link that carried a contextElement.
        /// </summary>
        private void SetDefinitionArcsHasContextElemnt(int definitionArcIndex, int definitionLink_Id)
        {
            Int32 roleHash = HashCodeGenerator.GetHashFromInt(definitionLink_Id);
            List<Int32> indexes;
            if (this.Keys_DefArcs_DefLinkId_ContextElement.TryGetValue(roleHash, out indexes))
            {
                if (!indexes.Contains(definitionArcIndex))
                    indexes.Add(definitionArcIndex);
            }
            else
            {
                this.Keys_DefArcs_DefLinkId_ContextElement.Add(roleHash, new List<Int32>() { definitionArcIndex });
            }
        }
        /// <summary>
        /// Records Keys
        /// </summary>
        /// <param name="locatorIndex"></param>
        /// <param name="locator"></param>
        private void SetLocatorsSearchKeys(int locatorIndex, Locator locator, int definitionLink_Id)
        {
            // Locators are filed by link+label, for FindLocator, and by link id alone, for the
            // Href-suffix scans.
            Int32 roleHash = HashCodeGenerator.GetHashFromComplex(definitionLink_Id, locator.Label);
            List<Int32> indexes;
            if (this.Keys_Locs_DefLinkId_Label.TryGetValue(roleHash, out indexes))
            {
                if (!indexes.Contains(locatorIndex))
                    indexes.Add(locatorIndex);
            }
            else
            {
                this.Keys_Locs_DefLinkId_Label.Add(roleHash, new List<Int32>() { locatorIndex });
            }
            indexes = null;
            roleHash = HashCodeGenerator.GetHashFromInt(definitionLink_Id);
            if (this.Keys_Locs_DefLinkId.TryGetValue(roleHash, out indexes))
            {
                if (!indexes.Contains(locatorIndex))
                {
                    indexes.Add(locatorIndex);
                    return;
                }
            }
            else
            {
                this.Keys_Locs_DefLinkId.Add(roleHash, new List<Int32>() { locatorIndex });
            }
        }
        /// <summary>
        /// Records Keys
        /// </summary>
        /// <param name="roleRefIndex"></param>
        /// <param name="roleRef"></param>
        private void SetRoleRefsSearchKeys(int roleRefIndex, RoleRef roleRef)
        {
            // RoleRefs are filed by a hash of their roleURI only, since they do not belong to a
            // definition link.
            Int32 roleHash = HashCodeGenerator.GetHashFromString(roleRef.RoleURI);
            List<Int32> indexes;
            if (this.Keys_RoleRefs_RoleURI.TryGetValue(roleHash, out indexes))
            {
                if (!indexes.Contains(roleRefIndex))
                    indexes.Add(roleRefIndex);
            }
            else
            {
                this.Keys_RoleRefs_RoleURI.Add(roleHash, new List<Int32>() { roleRefIndex });
            }
        }
        /// <summary>
        /// Записю RoleRef to Table and for Keys
        /// </summary>
        /// <param name="reader"></param>
        private void FillRoleRefs(XmlTextReader reader)
        {
            RoleRef defaultRef = new RoleRef();
            // RoleRef ids also run 0, 1, 2 in document order.
            int currentRoleRefs_Id = _roleRefs.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "roleURI", StringComparison.OrdinalIgnoreCase))
                {
                    defaultRef.RoleURI = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    defaultRef.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    defaultRef.Href = reader.Value;
                }
            }
            // Stored before indexing so the id filed in the index always resolves.
            _roleRefs.Add(currentRoleRefs_Id, defaultRef);
            SetRoleRefsSearchKeys(currentRoleRefs_Id, defaultRef);
        }
        /// <summary>
        /// Записю Locator to Table...
        /// and the same for Keys
        /// </summary>
        /// <param name="reader"></param>
        private void FillLocators(XmlTextReader reader)
        {
            Locator defaultLocator = new Locator();
            // Locator ids run 0, 1, 2 across the whole file, not per link.
            int currentLocator_Id = _locators.Count;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (string.Equals(reader.LocalName, "type", StringComparison.OrdinalIgnoreCase))
                {
                    defaultLocator.Type = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "href", StringComparison.OrdinalIgnoreCase))
                {
                    defaultLocator.Href = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "label", StringComparison.OrdinalIgnoreCase))
                {
                    defaultLocator.Label = reader.Value;
                }
                else if (string.Equals(reader.LocalName, "title", StringComparison.OrdinalIgnoreCase))
                {
                    defaultLocator.Title = reader.Value;
                }
            }
            // Locators are read only inside a definitionLink, so this is that link's id;
            // FindLocator relies on it to reject locators of other links.
            defaultLocator.Parent_Id = _currentDefinitionLink_Id; //iteraion definition link id               
            _locators.Add(currentLocator_Id, defaultLocator);
            SetLocatorsSearchKeys(currentLocator_Id, defaultLocator, _currentDefinitionLink_Id);
        }

        /// <summary>
        /// Перезапись всех коллекций
        /// </summary>
        private void ReInitMembers()
        {
            // All seven indexes and four tables are cleared and the link counter reset, so ids
            // restart at 0 on the next parse.
            this.Keys_DefArcs_DefLinkId_Type_ArcRole.Clear();
            this.Keys_DefArcs_DefLinkId_From_ArcRole.Clear();
            this.Keys_DefArcs_DefLinkId_ArcRole.Clear();
            this.Keys_DefArcs_DefLinkId_ContextElement.Clear();
            this.Keys_Locs_DefLinkId_Label.Clear();
            this.Keys_Locs_DefLinkId.Clear();
            this.Keys_RoleRefs_RoleURI.Clear();

            this._definitionLinks.Clear();
            this._definitionArcs.Clear();
            this._locators.Clear();
            this._roleRefs.Clear();
            this._currentDefinitionLink_Id = 0;
            // ReadDefinitionLinkbase sets the flag to true again right after calling this.
            _needReInit = false;
        }

        #endregion << Methods >>

        #region << Members >>

        /// <summary>
        /// All DefinitionLinks for generation of DefinitonLinkbaseBO
        /// </summary>
        private Dictionary<int, DefinitionLink> _definitionLinks = new Dictionary<int, DefinitionLink>();
        /// <summary>
        /// All DefinitionArcs for generation of DefinitonLinkbaseBO
        /// </summary>
        private Dictionary<int, DefinitionArc> _definitionArcs = new Dictionary<int, DefinitionArc>();
        /// <summary>
        /// All Locators for generation of DefinitonLinkbaseBO
        /// </summary>
        private Dictionary<int, Locator> _locators = new Dictionary<int, Locator>();
        /// <summary>
        /// All RoleRefs for generation of DefinitonLinkbaseBO
        /// </summary>
        private Dictionary<int, RoleRef> _roleRefs = new Dictionary<int, RoleRef>();
        /// <summary>
        /// Defintion Arcs HASH keys
        /// </summary>
        private HashTable<int, List<int>> Keys_DefArcs_DefLinkId_Type_ArcRole = new HashTable<int, List<int>>();
        /// <summary>
        /// Arc id buckets keyed by a hash of link id, from label and arcrole; used for
        /// hypercube-dimension, dimension-domain and domain-member traversal.
        /// </summary>
        private HashTable<int, List<int>> Keys_DefArcs_DefLinkId_From_ArcRole = new HashTable<int, List<int>>();
        /// <summary>
        /// Arc id buckets keyed by a hash of link id and arcrole; used for the dimension-default
        /// lookup.
        /// </summary>
        private HashTable<int, List<int>> Keys_DefArcs_DefLinkId_ArcRole = new HashTable<int, List<int>>();
        /// <summary>
        /// Arc id buckets keyed by a hash of the link id alone, holding only arcs with a non-empty
        /// contextElement.
        /// </summary>
        private HashTable<int, List<int>> Keys_DefArcs_DefLinkId_ContextElement = new HashTable<int, List<int>>();
        /// <summary>
        /// Locators HASH keys
        /// </summary>
        private HashTable<int, List<int>> Keys_Locs_DefLinkId_Label = new HashTable<int, List<int>>();
        /// <summary>
        /// Locator id buckets keyed by a hash of the link id alone; used when scanning a link's
        /// locators by Href suffix.
        /// </summary>
        private HashTable<int, List<int>> Keys_Locs_DefLinkId = new HashTable<int, List<int>>();
        /// <summary>
        /// RoleRefs HASH keys
        /// </summary>
        private HashTable<int, List<int>> Keys_RoleRefs_RoleURI = new HashTable<int, List<int>>();

        /// <summary>
        /// Id of the definitionLink being parsed; every arc and locator read after it is tagged
        /// with this value.
        /// </summary>
        private int _currentDefinitionLink_Id = 0;
        /// <summary>
        /// Path read by FillMembers; its last backslash-separated segment also becomes the result's
        /// Href.
        /// </summary>
        private readonly string _definitionLinkPath = string.Empty;
        /// <summary>
        /// Stores the path of the Definition Linkbase file
        /// to be parsed into DefinitonLinkbaseBO
        /// </summary>
        /// <param name="definitionLinkPath"></param>
        internal DefinitonLinkbaseXmlReader(string definitionLinkPath)
        {
            // Null, empty and whitespace-only paths are all rejected with ArgumentNullException;
            // the file itself is not opened until ReadDefinitionLinkbase.
            if (string.IsNullOrWhiteSpace(definitionLinkPath))
            {
                throw new ArgumentNullException("definitionLinkPath");
            }
            _definitionLinkPath = definitionLinkPath;
        }

        #endregion << Members >>


        #region IDisposable Members

        public void Dispose()
        {
            // Only empties the tables; the XML reader is already closed by the using block in
            // FillMembers.
            this.ReInitMembers();
        }

        #endregion
    }
    #endregion << private DefinitonLinkbaseXmlReader >>
}
