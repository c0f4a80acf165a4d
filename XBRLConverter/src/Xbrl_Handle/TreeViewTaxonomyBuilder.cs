/*
 * Matches XBRL facts against hypercubes in the definition linkbases of the loaded taxonomy and its
 * imports. A fact is matched by its prefix:name against each hypercube's primary-element tree.
 * Presentation label roles then sort matching cubes into begin, end or period use. Finally, the
 * cube's dimensions are checked against the context's explicit and typed members, and matching
 * cube hrefs are collected into typedNodeId. Helpers translate between namespaces and prefixes,
 * cache element names on taxonomy objects, fill per-cube name indexes and resolve hypercubes
 * referenced by target role through imported schemas.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using TaxonomyReader;
using XBRLConverter.Instance;
using System.Data;
using XBRLConverter.Model;
using XBRLConverter.Log;

namespace XBRLConverter.Xbrl_Handle
{
    public partial class TreeViewTaxonomyBuilder
    {
        /// <summary>
        /// Returns the first "all" hypercube, across every definition link of
        /// TaxonomyAndAllImportsWithDefinitionsOnly, whose primary-element tree holds the fact and
        /// whose dimensions match the context. Eligibility depends on presentation. With forBegin,
        /// the fact needs a START_LABEL entry. Without it, the fact needs an entry with another
        /// role, no entry at all, or no presentation link. For typed facts it keeps scanning,
        /// appending every matching href, and returns the first cube found.
        /// </summary>
        private HyperCubeBO SearchInDefinitionForLabel(Fact fact, Context context, bool isTyped, List<string> typedNodeId, out bool existInTaxonomy, bool forBegin)
        {
            // The out flag is assigned up front so every path, including no match at all, leaves
            // it defined.
            existInTaxonomy = false;
            // Prefix form such as "pfx:Name". Elements are compared through
            // GetNmspAndNameForTaxObj, which uses the same prefix lookup, so both sides must
            // resolve the namespace identically.
            string factMetricName = GetNmspAndNameOfFact(fact);
            HyperCubeBO result = null;

            foreach (XsdBO taxonomy in TaxonomyAndAllImportsWithDefinitionsOnly)
            {
                // A failure inside one taxonomy is logged and the loop moves on to the next. Hrefs
                // already added to typedNodeId and any result found so far are kept.
                try
                {
                    if (taxonomy.DefLink != null && taxonomy.DefLink.Count > 0)
                        foreach (var defLink in taxonomy.DefLink)
                        {
                            if (defLink.DefintionLinks != null && defLink.DefintionLinks.Count > 0)
                                foreach (var definition in defLink.DefintionLinks)
                                    foreach (var hypercube in definition.HyperCubes.Where(h => h.ArcRole == ArcRole.all))
                                    {
                                        // Only the primary element and its descendants are
                                        // searched. It is wrapped in a list because the search
                                        // takes a list of roots.
                                        HycElement hypercubeElement = CheckElementsAndReturnHycElement(
                                                new List<HycElement> { hypercube.HycPrimElement }, factMetricName);

                                        if (hypercubeElement != null)
                                        {
                                            PresentationLinkBO presentationLink = null;
                                            // presentationLink stays null when the definition has
                                            // no matching presentation link.
                                            CheckIfDefinitionHasPresentation(taxonomy, definition, ref presentationLink);
                                            // Without a presentation link, the cube qualifies only
                                            // when forBegin is false. For example, forBegin=false
                                            // gives true and forBegin=true gives false.
                                            bool existsInPresentation =
                                                presentationLink == null && !forBegin;

                                            if (presentationLink != null)
                                            {
                                                List<PresentationBO> presentations = new List<PresentationBO>();
                                                // Flattens the presentation tree. Binding each
                                                // entry's element afterwards is needed so
                                                // GetNmspAndNameForTaxObj can build names for the
                                                // comparisons below.
                                                GetAllElementsOfPresentation(presentationLink.Presentations, presentations);

                                                foreach (PresentationBO presentation in presentations)
                                                    SetElementToPresentation(presentation, false);

                                                if (forBegin)
                                                {
                                                    if (presentations.FirstOrDefault(p => p.PreferredLabelRole == START_LABEL &&
                                                                                            GetNmspAndNameForTaxObj(p) == factMetricName) != null)
                                                        existsInPresentation = true;
                                                }
                                                else
                                                {
                                                    // Example: if the fact appears in the presentation
                                                    // only with START_LABEL, both clauses fail and the
                                                    // cube is not eligible. If the fact is absent from
                                                    // the presentation entirely, the second clause makes
                                                    // it eligible.
                                                    if (presentations.FirstOrDefault(p => p.PreferredLabelRole != START_LABEL &&
                                                                                            GetNmspAndNameForTaxObj(p) == factMetricName) != null ||
                                                        presentations.FirstOrDefault(p => GetNmspAndNameForTaxObj(p) == factMetricName) == null)
                                                        existsInPresentation = true;
                                                }
                                            }

                                            if (existsInPresentation)
                                            {
                                                // Set before the dimension check, so a caller can
                                                // tell "fact is in the taxonomy" apart from
                                                // "dimensions matched".
                                                existInTaxonomy = true;

                                                if (CheckDimensions(hypercube.Dimensions, context))
                                                {
                                                    if (isTyped)
                                                    {
                                                        // Typed facts gather the href of every matching cube
                                                        // across all taxonomies rather than stopping at the
                                                        // first.
                                                        typedNodeId.Add(hypercube.Hypercube_Href);
                                                        // The first matching cube is the one returned for
                                                        // typed facts.
                                                        if (result == null) result = hypercube;
                                                    }
                                                    else
                                                        return hypercube;
                                                }
                                            }

                                        }
                                    }
                        }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("", ex);
                }
            }
            // Null when no eligible cube also matched the context's dimensions.
            return result;
        }

        /// <summary>
        /// Same walk as SearchInDefinitionForLabel, but it sorts each matching cube by period type.
        /// Instant elements count for period; duration elements count for begin or end according to
        /// presentation roles. Each exist flag is set only after the cube's dimensions match, and
        /// the flags accumulate across cubes. existInPresentationOrDefinition only records that
        /// some classification held. defaultDomainInContext is passed by ref through every
        /// dimension check and is not reset between cubes.
        /// </summary>
        private void SearchInDefinition(Fact fact, Context context, bool isTyped, List<string> typedNodeId, out bool existInPresentationOrDefinition,
                                    out bool existForBegin, out bool existForEnd, out bool existForPeriod, ref bool defaultDomainInContext)
        {
            existForBegin = false;
            existForEnd = false;
            existForPeriod = false;
            existInPresentationOrDefinition = false;
            string factMetricName = GetNmspAndNameOfFact(fact);
            HyperCubeBO result = null;

            foreach (XsdBO taxonomy in TaxonomyAndAllImportsWithDefinitionsOnly)
            {
                try
                {
                    if (taxonomy.DefLink != null && taxonomy.DefLink.Count > 0)
                        foreach (var defLink in taxonomy.DefLink)
                        {
                            if (defLink.DefintionLinks != null && defLink.DefintionLinks.Count > 0)
                                foreach (var definition in defLink.DefintionLinks)
                                    foreach (var hypercube in definition.HyperCubes.Where(h => h.ArcRole == ArcRole.all))
                                    {
                                        HycElement hypercubeElement = CheckElementsAndReturnHycElement(
                                                new List<HycElement> { hypercube.HycPrimElement }, factMetricName);

                                        if (hypercubeElement != null)
                                        {
                                            bool forBegin = false;
                                            bool forEnd = false;
                                            bool forPeriod = false;


                                            // Once some cube has satisfied the period case, later
                                            // instant cubes are no longer classified for it.
                                            if (!existForPeriod && hypercubeElement.Element.PeriodType == XsdPeriodType.instant)
                                                forPeriod = true;

                                            // The presentation lookup runs only for duration
                                            // elements, and only while begin or end is still
                                            // missing.
                                            if ((!existForBegin || !existForEnd) && hypercubeElement.Element.PeriodType == XsdPeriodType.duration)
                                            {
                                                PresentationLinkBO presentationLink = null;
                                                CheckIfDefinitionHasPresentation(taxonomy, definition, ref presentationLink);

                                                if (presentationLink != null)
                                                {
                                                    List<PresentationBO> presentations = new List<PresentationBO>();
                                                    GetAllElementsOfPresentation(presentationLink.Presentations, presentations);

                                                    foreach (PresentationBO presentation in presentations)
                                                        SetElementToPresentation(presentation, false);

                                                    if (!existForBegin && presentations.FirstOrDefault(p => p.PreferredLabelRole == START_LABEL &&
                                                                                            GetNmspAndNameForTaxObj(p) == factMetricName) != null)
                                                        forBegin = true;

                                                    // && binds tighter than ||, so forEnd is also set
                                                    // whenever the fact has no presentation entry,
                                                    // regardless of existForEnd.
                                                    if (!existForEnd && presentations.FirstOrDefault(p => p.PreferredLabelRole != START_LABEL &&
                                                                                            GetNmspAndNameForTaxObj(p) == factMetricName) != null ||
                                                        presentations.FirstOrDefault(p => GetNmspAndNameForTaxObj(p) == factMetricName) == null)
                                                        forEnd = true;
                                                }
                                                else
                                                    forEnd = true;
                                            }

                                            // Example: a duration fact listed only with
                                            // START_LABEL gives forBegin=true and forEnd=false.
                                            // Only existForBegin can then become true from this
                                            // cube.
                                            if (forBegin || forEnd || forPeriod)
                                            {
                                                existInPresentationOrDefinition = true;
                                                // CheckDomains may set the shared ref flag to true
                                                // when the context uses a dimension's default
                                                // member. It then stays true for the cubes checked
                                                // after this one.
                                                if (CheckDimensions(hypercube.Dimensions, context, ref defaultDomainInContext))
                                                {
                                                    if (forBegin)
                                                        existForBegin = true;
                                                    if (forEnd)
                                                        existForEnd = true;
                                                    if (forPeriod)
                                                        existForPeriod = true;

                                                    // Typed facts never return early, so every matching
                                                    // cube's href is collected.
                                                    if (isTyped) 
                                                    {
                                                        typedNodeId.Add(hypercube.Hypercube_Href);
                                                        if (result == null) result = hypercube;
                                                    }

                                                    else if (existForBegin && existForEnd && existForPeriod)
                                                        return;
                                                }
                                            }
                                        }
                                    }
                        }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("", ex);
                }
            }
        }

        /// <summary>
        /// Works from a prefix:name and an axis/member list instead of a Fact and Context, and
        /// searches one taxonomy only. It appends the href of every cube from GetHyperCubesAll that
        /// contains the name and matches the axes. Exceptions are logged, and entries added before
        /// the failure stay in typedNodeId.
        /// </summary>
        private void SearchInDefinitionWithoutFact(string factMetricName, List<AxisWithMember> axisesWithMembers, XsdBO taxonomy,
                                                    List<string> typedNodeId)
        {
            try
            {
                List<DefinitonLinkbaseBO> defLinkBaseRes = taxonomy.DefLink;
                for (int i = 0; i < defLinkBaseRes.Count; ++i)
                {
                    DefinitonLinkbaseBO defLink = defLinkBaseRes[i];
                    for (int j = 0; j < defLink.DefintionLinks.Count; ++j)
                    {
                        var definition = defLink.DefintionLinks[j];
                        List<HyperCubeBO> hCubes = GetHyperCubesAll(definition);
                        foreach (HyperCubeBO cube in hCubes)
                            if (CheckElements(cube, factMetricName))
                                if (CheckDimensions(cube.Dimensions, axisesWithMembers))
                                    typedNodeId.Add(cube.Hypercube_Href);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("SearchInDefinitionWithoutFact", ex);
            }
        }

        /// <summary>
        /// Convenience overload for callers that don't need to know whether a default member
        /// appeared in the context.
        /// </summary>
        private bool CheckDimensions(List<HycDimension> dimensions, Context context)
        {
            bool defaultDomainInContext = false;
            return CheckDimensions(dimensions, context, ref defaultDomainInContext);
        }

        private bool CheckDimensions(List<HycDimension> dimensions, Context context, ref bool defaultDomainInContext)
        {
            // The scenario takes precedence: when a Scenario is present, segment members are
            // ignored. With neither, the collections are empty, so only dimensions with a valid
            // default member can pass.
            ExplicitMemberCollection explMembers = context.Scenario != null ? context.Scenario.ExplicitMembers :
                                                        context.Entity != null && context.Entity.Segment != null ? context.Entity.Segment.ExplicitMembers :
                                                        new ExplicitMemberCollection();

            TypedMemberCollection typedMembers = context.Scenario != null ? context.Scenario.TypedMembers :
                                                        context.Entity != null && context.Entity.Segment != null ? context.Entity.Segment.TypedMembers :
                                                        new TypedMemberCollection();

            return CheckDimensionsByCollectionsOfMembers(dimensions, explMembers, typedMembers, ref defaultDomainInContext);
        }

        /// <summary>
        /// Builds member collections from axis descriptions. Entries without a TypedDomainRef
        /// become explicit members; the rest become typed members.
        /// </summary>
        private bool CheckDimensions(List<HycDimension> dimensions, List<AxisWithMember> axisesWithMembers)
        {
            ExplicitMemberCollection explMembers = new ExplicitMemberCollection();
            TypedMemberCollection typedMembers = new TypedMemberCollection();

            foreach (var axisWithMember in axisesWithMembers)
            {
                if (String.IsNullOrEmpty(axisWithMember.TypedDomainRef))
                    explMembers.Add(axisWithMember.AxisName, axisWithMember.ElementName, axisWithMember.AxisNamespace, axisWithMember.ElementNamespace);
                else
                    typedMembers.Add(axisWithMember.AxisName, axisWithMember.ElementName, axisWithMember.TypedDomainRef, axisWithMember.AxisNamespace,
                                     axisWithMember.TypedDomainRefNamespace);
            }

            // The default-in-context result is discarded here.
            bool defaultDomainInContext = false;
            return CheckDimensionsByCollectionsOfMembers(dimensions, explMembers, typedMembers, ref defaultDomainInContext);
        }

        /// <summary>
        /// True only when every cube dimension is satisfied and every context member is claimed by
        /// some dimension. Parallel bool lists, indexed by member position, record which members
        /// were claimed. A context with a member for an axis the cube lacks therefore fails at the
        /// final loops.
        /// </summary>
        private bool CheckDimensionsByCollectionsOfMembers(List<HycDimension> dimensions, ExplicitMemberCollection explMembers, TypedMemberCollection typedMembers,
                                                            ref bool defaultDomainInContext)
        {
            // Null collections are treated as empty.
            int countExplMembers = explMembers == null ? 0 : explMembers.Count;
            int countTypedMembers = typedMembers == null ? 0 : typedMembers.Count;

            List<bool> foundedChecks = new List<bool>();
            for (int i = 0; i < countExplMembers; ++i)
                foundedChecks.Add(false);

            List<bool> foundedTypedChecks = new List<bool>(countTypedMembers);
            for (int i = 0; i < countTypedMembers; ++i)
                foundedTypedChecks.Add(false);

            foreach (var dim in dimensions)
            {
                var dimensionDomains = dim.Domains;

                // An explicit dimension with no domains of its own borrows them from the
                // same-labelled dimension of the cube named by TargetRoleRef. That cube is
                // resolved once and cached on dim.HyperCubeRef.
                if (!dim.IsTyped &&
                    (dim.Domains == null || dim.Domains.Count == 0))
                {
                    if (!String.IsNullOrEmpty(dim.TargetRoleRef) && dim.HyperCubeRef == null)
                        dim.HyperCubeRef = GetHyperCubeRef(Taxonomy, dim.TargetRoleRef);

                    if (dim.HyperCubeRef != null && dim.HyperCubeRef.Dimensions != null && dim.HyperCubeRef.Dimensions.Count > 0)
                    {
                        HycDimension hypDimensionWithDomains = dim.HyperCubeRef.Dimensions.FirstOrDefault(d => d.Dimension_Label == dim.Dimension_Label);
                        if (hypDimensionWithDomains != null)
                            dimensionDomains = hypDimensionWithDomains.Domains;
                    }
                }

                if (dim.IsTyped)
                {
                    // A typed dimension cannot be satisfied without a typed-member collection.
                    if (typedMembers == null) return false;
                    SetElementToTaxonomyObject(dim);

                    // nameAxis is in prefix form. A member matches when its namespace plus name
                    // equals it, or when its bare name alone equals it. The typed domain reference
                    // is compared the same way.
                    string nameAxis = GetNmspAndNameForTaxObj(dim);

                    string nameTypedDomainRef = "";
                    if (!String.IsNullOrEmpty(dim.TypedDomainRefNmsp))
                        nameTypedDomainRef = dim.TypedDomainRefNmsp + ":" + dim.TypedDomainRef;
                    else
                        nameTypedDomainRef = dim.TypedDomainRef;

                    // Checks for a match first so that First below cannot throw.
                    if (typedMembers.Where(m => (m.Dimension.Namespace + ":" + m.Dimension.Name == nameAxis || m.Dimension.Name == nameAxis)
                                                && (m.Domain.Namespace + ":" + m.Domain.Name == nameTypedDomainRef || m.Domain.Name == nameTypedDomainRef)).Count() == 0)
                        return false;

                    // Only the first matching member is marked. A second member for the same axis
                    // stays unmarked and makes the final check return false.
                    int ind = typedMembers.IndexOf(typedMembers.First(m => (m.Dimension.Namespace + ":" + m.Dimension.Name == nameAxis || m.Dimension.Name == nameAxis)
                                                                            && (m.Domain.Namespace + ":" + m.Domain.Name == nameTypedDomainRef || m.Domain.Name == nameTypedDomainRef)));
                    foundedTypedChecks[ind] = true;

                    continue;
                }
                else
                {
                    // ind stays -1 when the dimension is satisfied by its default member, so no
                    // context member is claimed.
                    int ind = -1;
                    if (explMembers != null && explMembers.Count != 0)
                    {
                        HycDomain defaultDomain = null;
                        // defaultDomain receives the taxonomy's default member for this dimension
                        // when one is declared, even if that member is not in the dimension's
                        // domains.
                        bool defaultMemberExist = CheckIfDimensionHasDefaultMember(dim, ref defaultDomain);
                        if (defaultDomain != null)
                            SetElementToTaxonomyObject(defaultDomain);

                        // When no member matches, a default member explicitly present in the
                        // context fails the cube. The flag is shared by ref, so once true it fails
                        // any later unmatched dimension too. Otherwise the dimension passes only
                        // if it has a valid default. Example: dims A (with default) and B, context
                        // B=b1. A passes by default, B claims index 0, and the result is true.
                        if (!CheckDomains(dimensionDomains, explMembers, dim, out ind, defaultDomain, ref defaultDomainInContext))
                        {
                            if (defaultDomainInContext)
                                return false;
                            else if (!defaultMemberExist)
                                return false;
                        }
                    }
                    else
                    {
                        // With no explicit members at all, each explicit dimension must fall back
                        // to a default member.
                        if (!CheckIfDimensionHasDefaultMember(dim))
                            return false;
                    }

                    if (ind != -1)
                        foundedChecks[ind] = true;
                }
            }

            // Every explicit context member must have been claimed by some dimension.
            foreach (var f in foundedChecks)
                if (!f)
                    return false;

            foreach (var f in foundedTypedChecks)
                if (!f)
                    return false;

            return true;
        }

        /// <summary>
        /// Overload that discards the default domain.
        /// </summary>
        private bool CheckIfDimensionHasDefaultMember(HycDimension dim)
        {
            HycDomain defaultDomain = null;
            return CheckIfDimensionHasDefaultMember(dim, ref defaultDomain);
        }

        /// <summary>
        /// Finds the DefaultDimensions entry with the same Href; its first domain is taken as the
        /// default member. The result is true only if that member occurs somewhere in the
        /// dimension's domain tree, either its own or one borrowed from the target-role cube.
        /// defaultDomain is assigned whenever an entry exists, even if the containment check fails.
        /// </summary>
        private bool CheckIfDimensionHasDefaultMember(HycDimension dim, ref HycDomain defaultDomain)
        {
            HycDimension checkDefault = DefaultDimensions.FirstOrDefault(d => d.Href == dim.Href);
            bool defaultMemberExist = checkDefault != null;
            if (!defaultMemberExist)
                return false;

            var hCubeDomains = dim.Domains;
            if (!String.IsNullOrEmpty(dim.TargetRoleRef) && dim.HyperCubeRef == null)
                dim.HyperCubeRef = GetHyperCubeRef(Taxonomy, dim.TargetRoleRef);

            if ((hCubeDomains == null || hCubeDomains.Count == 0) &&
                dim.HyperCubeRef != null && dim.HyperCubeRef.Dimensions != null && dim.HyperCubeRef.Dimensions.Count > 0)
            {
                HycDimension newDimWithDomains = dim.HyperCubeRef.Dimensions.FirstOrDefault(d => d.Dimension_Label == dim.Dimension_Label);
                if (newDimWithDomains != null)
                    hCubeDomains = newDimWithDomains.Domains;
            }

            // Any DefaultDimensions entry is expected to carry at least one domain, since
            // Domains[0] is read directly.
            defaultMemberExist = CheckIfDomainsContainDomain(hCubeDomains, checkDefault.Domains[0]);
            defaultDomain = checkDefault.Domains[0];

            return defaultMemberExist;
        }

        /// <summary>
        /// Depth-first search of a domain tree by Href. Each level's direct domains are checked
        /// before descending into their children.
        /// </summary>
        private bool CheckIfDomainsContainDomain(List<HycDomain> domains, HycDomain hycDomain)
        {
            if (domains == null || domains.Count == 0)
                return false;

            if (domains.Any(d => d.Href == hycDomain.Href))
                return true;

            foreach (var innerDomain in domains)
            {
                if (CheckIfDomainsContainDomain(innerDomain.ChildDomains, hycDomain))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first over the domain tree, checking each domain before its children. A member
        /// matches by the domain's local element name and by axis in either prefix or
        /// full-namespace form. On a match, index is the first such member's position. If that
        /// member is the default, defaultDomainInContext is set and false is returned. index is -1
        /// when nothing matches at any depth.
        /// </summary>
        private bool CheckDomains(List<HycDomain> domains, ExplicitMemberCollection explMembers, HycDimension dim, out int index, HycDomain defaultDomain,
                                  ref bool defaultDomainInContext)
        {
            if (domains != null)
            {
                foreach (var domain in domains)
                {
                    SetElementToTaxonomyObject(domain);
                    SetElementToTaxonomyObject(dim);

                    string name = domain.Element?.Name;
                    string fullNameAxis = GetFullNmspAndNameForTaxObj(dim);
                    string nameAxis = GetNmspAndNameForTaxObj(dim);

                    if (explMembers.Where(
                            m => (m.Value.Name == name) &&
                            (m.Dimension.Namespace + ":" + m.Dimension.Name == nameAxis
                            || m.Dimension.Namespace + ":" + m.Dimension.Name == fullNameAxis)).Count() > 0)
                    {
                        index = explMembers.IndexOf(explMembers.First(m => (m.Value.Name == name) &&
                                                                 (m.Dimension.Namespace + ":" + m.Dimension.Name == nameAxis
                                                                 || m.Dimension.Namespace + ":" + m.Dimension.Name == fullNameAxis)));

                        // The default is recognised by local element name only, without comparing
                        // namespaces.
                        if (explMembers[index].Value.Name == defaultDomain?.Element?.Name)
                        {
                            defaultDomainInContext = true;
                            return false;
                        }

                        return true;
                    }

                    if (CheckDomains(domain.ChildDomains, explMembers, dim, out index, defaultDomain, ref defaultDomainInContext))
                        return true;
                }
            }

            index = -1;
            return false;
        }

        /// <summary>
        /// Reverse lookup from full namespace URI to prefix. A missing or null key throws inside
        /// the try; the error is logged and "" is returned, so the built names start with ":".
        /// </summary>
        public string GetPrefixByFullNmsp(string nameSpace)
        {
            try
            {
                if (FullNamespacesFromTaxonomyAndAllImports != null)
                    return FullNamespacesFromTaxonomyAndAllImports[nameSpace];
                else
                    return "";
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error("Не найден префикс для пространства имен " + nameSpace, ex);
                return "";
            }
        }

        /// <summary>
        /// Lookup from prefix to full namespace. A missing key is logged and yields "".
        /// </summary>
        public string GetFullNmspByPrefix(string nmspPrefix)
        {
            try
            {
                if (NamespacesFromTaxonomyAndAllImports != null)
                    return NamespacesFromTaxonomyAndAllImports[nmspPrefix];
                else
                    return "";
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Не найдено пространство имен для префикса " + nmspPrefix, ex);
                return "";
            }
        }

        private bool CheckElements(HyperCubeBO cube, string factMetricName)
        {
            return GetElementFromCube(cube, factMetricName) != null;
        }

        /// <summary>
        /// Uses the cube's name index. On a miss, the primary-element tree is walked to fill the
        /// index and the lookup is retried. Each later lookup for a name absent from the cube
        /// repeats the walk. When several elements share a name, the first registered is returned.
        /// </summary>
        private HycElement GetElementFromCube(HyperCubeBO cube, string factMetricName)
        {
            List<HycElement> hycElements = null;
            HycElement result = null;
            if (!cube.GetElementByName(factMetricName, out hycElements))
            {
                FillCubeList(cube, new List<HycElement> { cube.HycPrimElement });
                cube.GetElementByName(factMetricName, out hycElements);
            }
            if (hycElements != null && hycElements.Any())
                result = hycElements[0];
            return result;
        }

        /// <summary>
        /// Registers every element of the tree, depth-first, under its prefix:name. Each element is
        /// bound first so its name can be built.
        /// </summary>
        private void FillCubeList(HyperCubeBO cube, List<HycElement> children)
        {
            if (children != null)
            {
                for (int i = 0; i < children.Count; ++i)
                {
                    HycElement el = children[i];
                    SetElementToTaxonomyObject(el);
                    string metricName = GetNmspAndNameForTaxObj(el);
                    cube.AddElementByName(metricName, el);
                    if (el.Children != null && el.Children.Any()) FillCubeList(cube, el.Children);
                }
            }
        }

        /// <summary>
        /// Checks the top-level elements itself, then delegates each subtree to
        /// CheckElementsAndReturnHycElement. The first element in pre-order whose prefix:name
        /// equals the fact name is returned, or null.
        /// </summary>
        private HycElement FillCubeHycElements(List<HycElement> children, string factMetricName)
        {
            if (children != null)
            {
                for (int i = 0; i < children.Count; ++i)
                {
                    HycElement el = children[i];
                    SetElementToTaxonomyObject(el);

                    string metricName = GetNmspAndNameForTaxObj(el);
                    if (metricName == factMetricName) return el;
                    HycElement result = CheckElementsAndReturnHycElement(el.Children, factMetricName);
                    if (result != null) return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Pre-order depth-first search that returns the first element named factMetricName. Every
        /// visited element gets its taxonomy element bound, and its name is cached as a side
        /// effect.
        /// </summary>
        private HycElement CheckElementsAndReturnHycElement(List<HycElement> children, string factMetricName)
        {
            if (children != null)
            {
                for (int i = 0; i < children.Count; ++i)
                {
                    HycElement el = children[i];
                    SetElementToTaxonomyObject(el);

                    string metricName = GetNmspAndNameForTaxObj(el);
                    if (metricName == factMetricName) return el;
                    HycElement result = CheckElementsAndReturnHycElement(el.Children, factMetricName);
                    if (result != null) return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Only presentation links with no matching definition are walked. Their elements are
        /// recorded into the begin, end and period sets used for facts without scenario or segment.
        /// </summary>
        private void GetPresentation(XsdBO taxonomy)
        {
            foreach (var presLink in taxonomy.PresLink)
            {
                foreach (var link in presLink.PresentationLinks)
                    if (!CheckIfPresentationHasDefinition(taxonomy, link))
                    {
                        foreach (PresentationBO pres in link.Presentations)
                            SearchInPresentation(pres);
                    }
            }
        }

        /// <summary>
        /// Classification: a duration element with START_LABEL goes to begin, any other duration
        /// element to end, and instant to period. Other period types are not recorded. Names are
        /// stored in full-namespace form, unlike the prefix form used for matching elsewhere, and
        /// children are always visited.
        /// </summary>
        private void SearchInPresentation(PresentationBO presentation)
        {
            SetElementToPresentation(presentation, false);

            if (presentation.PreferredLabelRole == START_LABEL &&
                presentation.Element.PeriodType == XsdPeriodType.duration)
                _factsWithEmptyScenarioOrSegmentForBegin.Add(GetFullNmspAndNameForTaxObj(presentation));
            else if (presentation.Element.PeriodType == XsdPeriodType.duration)
                _factsWithEmptyScenarioOrSegmentForEnd.Add(GetFullNmspAndNameForTaxObj(presentation));
            else if (presentation.Element.PeriodType == XsdPeriodType.instant)
                _factsWithEmptyScenarioOrSegmentForPeriod.Add(GetFullNmspAndNameForTaxObj(presentation));

            if (presentation.Children != null)
            {
                foreach (var child in presentation.Children)
                    SearchInPresentation(child);
            }
        }

        /// <summary>
        /// Not cached. Missing namespace or element parts leave empty pieces, for example ":Name".
        /// </summary>
        private static string GetFullNmspAndNameForTaxObj(TaxonomyObject el)
        {
            return el.XSD_OfElement?.TargetNamespace + ":" + el.Element?.Name;
        }

        /// <summary>
        /// The prefix form is computed once and cached in NmspAndName. The element and its schema
        /// must be bound before the first call, or the cached value keeps the missing pieces.
        /// </summary>
        private string GetNmspAndNameForTaxObj(TaxonomyObject el)
        {
            if (String.IsNullOrEmpty(el.NmspAndName))
            {
                string prefix = GetPrefixByFullNmsp(el.XSD_OfElement?.TargetNamespace);
                el.NmspAndName = prefix + ":" + el.Element?.Name;
            }
            return el.NmspAndName;
        }

        /// <summary>
        /// Built from the metric's namespace prefix and the fact's element name. An unknown
        /// namespace gives ":Name".
        /// </summary>
        public string GetNmspAndNameOfFact(Fact _fact)
        {
            return GetPrefixByFullNmsp(_fact.Metric.Namespace) + ":" + _fact.ElementName;
        }

        /// <summary>
        /// For each cube with a TargetRoleRef that is not yet resolved, looks the referenced cube
        /// up in Taxonomy and then in each AdditionalTaxonomies entry in order, keeping the first
        /// hit. Already-resolved cubes and cubes without a role are left untouched.
        /// </summary>
        public void SetHyperCubeOfExclusions(DefinitionLinkBO definition)
        {
            foreach (HyperCubeBO cube in definition.HyperCubes)
            {
                if (!String.IsNullOrEmpty(cube.TargetRoleRef) && cube.HyperCubeRef == null)
                {
                    HyperCubeBO myCube = GetHyperCubeRef(Taxonomy, cube.TargetRoleRef);
                    if (myCube != null) cube.HyperCubeRef = myCube;

                    if (myCube == null)
                        foreach (XsdBO importedTaxonomy in AdditionalTaxonomies)
                        {
                            myCube = GetHyperCubeRef(importedTaxonomy, cube.TargetRoleRef);
                            if (myCube != null)
                            {
                                cube.HyperCubeRef = myCube;
                                break;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Search order: imported schemas that declare elements (recursively), then this taxonomy's
        /// own definition links, then imported schemas without elements. The first cube found for
        /// the target role is returned, or null.
        /// </summary>
        private static HyperCubeBO GetHyperCubeRef(XsdBO taxonomy, string targetRoleRef)
        {
            HyperCubeBO res = null;

            if (taxonomy.ImportedXsds != null)
            {
                foreach (XsdBO imp in taxonomy.ImportedXsds)
                {
                    if (imp.Elements.Any())
                    {
                        res = GetHyperCubeRef(imp, targetRoleRef);
                        if (res != null)
                            break;
                    }
                }
            }

            if (res == null)
            {
                foreach (DefinitonLinkbaseBO defLink in taxonomy.DefLink)
                {
                    foreach (DefinitionLinkBO r in defLink.DefintionLinks)
                    {
                        res = r.GetCubesForTargetRole(targetRoleRef).FirstOrDefault();
                        if (res != null)
                            break;
                    }

                    if (res != null)
                        break;
                }
            }

            if (res == null && taxonomy.ImportedXsds != null)
            {
                foreach (XsdBO imp in taxonomy.ImportedXsds)
                {
                    if (!imp.Elements.Any())
                    {
                        res = GetHyperCubeRef(imp, targetRoleRef);
                        if (res != null)
                            break;
                    }
                }
            }


            return res;
        }
    }
}
