using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Assertion.XbrlDimension;

namespace XBRLConverter.Assertion.Validate
{
    public class ValidateDimensionalPrimaryItem
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private DTS dts;
        /// <summary>
        /// This is handed to HyperlinkReference when a typedDomainRef value is resolved to an
        /// element id.
        /// </summary>
        public IAddressChanger AddressChanger { get; set; }


        public ValidateDimensionalPrimaryItem(DTS dtsXbrl, IAddressChanger addressChanger)
        {
            // Both fields must be set here, before ValidationOfPrimaryItems runs, because the
            // validation reads dts and passes AddressChanger on to HyperlinkReference.
            this.dts = dtsXbrl;
            this.AddressChanger = addressChanger;
            // The constructor runs the whole validation at once. The outcome is reported only
            // through dts.ValidatedInstance and the log, so both fields must be assigned before
            // this call.
            ValidationOfPrimaryItems();
        }

        private void ValidationOfPrimaryItems()
        {
            int cont = 0;
            // The per-context checks run only when the taxonomy defines at least one dimensional
            // relationship set. Without one, no context is checked and only the fact loop below
            // runs.
            if (dts.DtsDimension.DimensionalRelationshipSets.Count > 0)
            {
                foreach (Context context in dts.InstanceXbrlDoc.Contexts)
                {
                    // For an instance without facts, the context-level checks set the result
                    // directly. The expression is combined with the earlier value, so a failure
                    // recorded for an earlier context is kept.
                    if (dts.InstanceXbrlDoc.Facts.Count == 0)
                    {
                        // The && operators short-circuit, so once one check fails the later checks
                        // are not run and write no log entries.
                        dts.ValidatedInstance &= IsValidExplicitDimensionMultipleValues(context) && IsValidTypedDimensionMultipleValues(context) && IsValidDimensionContents(context);
                    }
                    // These two run for every context whether or not facts exist. They can only
                    // set ValidatedInstance to false, never back to true.
                    ValidateDefaultValueInInstance(context);
                    ValidateValueExplicitDimension(context);
                }
            }

            foreach (Fact factItem in dts.InstanceXbrlDoc.Facts)
            {
                    cont++;
                    // Both flags start true. A fact that is not a FactItem therefore never marks
                    // the instance invalid.
                    bool validation = true;
                    bool validationDRSCompsIsNull = true;
                    if (factItem is FactItem)
                    {
                        var fact = factItem as FactItem;
                    // A fact is accepted as soon as one role accepts it, which is why the loop
                    // breaks on the first success. If no role accepts it, validation keeps the
                    // result of the last role that had relationship sets for the concept.
                    foreach (DimensionalRelationshipSet drs in dts.DtsDimension.DimensionalRelationshipSets)
                    {
                        // This is a per-fact copy holding only the relationship sets that apply to
                        // this fact's concept in this role: the direct ones first, then those
                        // inherited from ancestor primary items.
                        DimensionalRelationshipSet drsLocal = new DimensionalRelationshipSet() { DRSRole = drs.DRSRole };
                        List<ConsecutiveRelationshipsSet> listConsecutiveRelationshipsSets = GetConsecutiveRelationshipsSets(fact.Concept, drs.DRSRole);
                        drsLocal.ConsecutiveRelationshipsSets.AddRange(listConsecutiveRelationshipsSets);

                        List<ConsecutiveRelationshipsSet> listConsecutiveRelationshipsSetsInherides = GetCRSInherited(fact.Concept, drs.DRSRole);
                        drsLocal.ConsecutiveRelationshipsSets.AddRange(listConsecutiveRelationshipsSetsInherides);

                        // Roles that say nothing about this concept are skipped and leave
                        // validation unchanged.
                        if (drsLocal.ConsecutiveRelationshipsSets.Count > 0)
                        {
                            validationDRSCompsIsNull = false;
                                validation = ValidatePrimaryItem(fact, drsLocal);
                                if (validation) break;
                            
                        }
                    }
                    // When no role covers the concept, only the duplicate-dimension checks run.
                    // Their return values are not used here, so they only write log entries and do
                    // not change validation.
                    if (validationDRSCompsIsNull)
                    {
                        IsValidExplicitDimensionMultipleValues(fact.ContextRef);
                        IsValidTypedDimensionMultipleValues(fact.ContextRef);

                    }
                    }
                    if (validation == false)
                    {
                        dts.ValidatedInstance = false;
                    }
            }
    }

        /// <summary>
        /// Retrieves the consecutive relationship sets for a specific primary item and DRS role.
        /// </summary>
        /// <param name="primaryItem">The primary item concept.</param>
        /// <param name="DRSRole">The DRS role.</param>
        /// <returns>A list of consecutive relationship sets matching the specified criteria.</returns>
        internal List<ConsecutiveRelationshipsSet> GetConsecutiveRelationshipsSets(Concept primaryItem, string DRSRole)
        {
            List<ConsecutiveRelationshipsSet> resultSets = new List<ConsecutiveRelationshipsSet>();
            foreach (var drs in dts.DtsDimension.DimensionalRelationshipSets)
            {
                foreach (var crs in drs.ConsecutiveRelationshipsSets)
                {
                    // A role string may appear on more than one relationship set, so matches are
                    // gathered across all of them. Both the primary item id and the role must
                    // match.
                    if (primaryItem.Id.Equals(crs.HasHypercube.PrimaryItem.Id) && drs.DRSRole.Equals(DRSRole))
                    {
                        resultSets.Add(crs);
                    }
                }
            }
            return resultSets;
        }


        /// <summary>
        /// Retrieves the inherited consecutive relationship sets for a given primary item and DRS role.
        /// </summary>
        /// <param name="primaryItem">The primary item concept.</param>
        /// <param name="DRSRole">The DRS role.</param>
        /// <returns>A list of consecutive relationship sets matching the criteria.</returns>
        internal List<ConsecutiveRelationshipsSet> GetCRSInherited(Concept primaryItem, string DRSRole)
        {
            List<ConsecutiveRelationshipsSet> resultSets = new List<ConsecutiveRelationshipsSet>();

            foreach (var inheritance in dts.DtsDimension.Inheritances)
            {
                foreach (var primaryItemInherited in inheritance.PrimaryItemsInherited)
                {
                    // An inheritance counts only when its source role equals the requested role.
                    // The sets returned are those of the ancestor (inheritance.PrimaryItem), not
                    // of the inheriting concept.
                    if (primaryItemInherited.Id.Equals(primaryItem.Id) && inheritance.SourceRole.Equals(DRSRole))
                    {
                        List<ConsecutiveRelationshipsSet> consecutiveRelationshipsSets = GetConsecutiveRelationshipsSets(inheritance.PrimaryItem, DRSRole);
                        if (consecutiveRelationshipsSets.Count > 0)
                        {
                            resultSets.AddRange(consecutiveRelationshipsSets);
                        }
                    }
                }
            }
            return resultSets;
        }

        /// <summary>
        /// Validates a primary item against a DRS (Dimensional Relationship Set).
        /// </summary>
        /// <param name="itemToValidate">The item to validate.</param>
        /// <param name="drs">The DRS (Dimensional Relationship Set) to validate against.</param>
        /// <returns>True if the primary item is valid; otherwise, false.</returns>
        private bool ValidatePrimaryItem(FactItem itemToValidate, DimensionalRelationshipSet drs)
        {
            Context contextItem = itemToValidate.ContextRef;
            List<XElement> explicitMembers = contextItem.ExplicitMembers;

            // Only one or two hypercubes per set are handled. A set with zero or more than two
            // returns true without any check.
            if (drs.ConsecutiveRelationshipsSets.Count == 1)    // just one hypercube in the DRS
            {
                string compositor = drs.ConsecutiveRelationshipsSets[0].HasHypercube.Compositor;
                bool isValidHypercube = IsValidHypercube(contextItem, drs.ConsecutiveRelationshipsSets[0]);   // verify if hypercube is valid
                // An 'all' hypercube must be satisfied by the context, and a 'notAll' hypercube
                // must not be. Both hypercube outcomes are computed before the compositor tests,
                // so using & or && here changes nothing.
                if (compositor.Equals("http://xbrl.org/int/dim/arcrole/all") && !isValidHypercube)
                {
                    log.Error("Validation error on instance: There is just one hypercube(" + drs.ConsecutiveRelationshipsSets[0].HasHypercube.Hypercube.Concept.Name + ") in DRS(" + drs.DRSRole + ") and is invalid for the 'all' operation . Item: " + itemToValidate.Name + " Context: "+ itemToValidate.ContextRefName);
                    return false;
                }
                if (compositor.Equals("http://xbrl.org/int/dim/arcrole/notAll") & isValidHypercube)
                {
                    log.Error("Validation error on instance: There is just one hypercube(" + drs.ConsecutiveRelationshipsSets[0].HasHypercube.Hypercube.Concept.Name + ") in DRS(" + drs.DRSRole + ") and is valid for the 'notAll' operation  . Item: " + itemToValidate.Name + " Context: "+ itemToValidate.ContextRefName);
                    return false;
                }
            }

            // With two hypercubes, each branch below handles one pairing of compositors. The
            // closed flag of a notAll side limits which branches apply, and any branch that
            // matches and fails returns false.
            if (drs.ConsecutiveRelationshipsSets.Count == 2) // both the hypercubes in the DRS
            {
                // Verify hypercube combination (only handling for 2 hypercubes)
                string compositor1 = drs.ConsecutiveRelationshipsSets[0].HasHypercube.Compositor;
                bool isValidHypercube1 = IsValidHypercube(contextItem, drs.ConsecutiveRelationshipsSets[0]);
                bool closed1 = drs.ConsecutiveRelationshipsSets[0].HasHypercube.Closed;

                string compositor2 = drs.ConsecutiveRelationshipsSets[1].HasHypercube.Compositor;
                bool isValidHypercube2 = IsValidHypercube(contextItem, drs.ConsecutiveRelationshipsSets[1]);
                bool closed2 = drs.ConsecutiveRelationshipsSets[1].HasHypercube.Closed;


                // & binds tighter than &&, so this reads as (all and valid) && (notAll and not
                // closed). Only when that holds is the combination check consulted.
                if (compositor1.Equals("http://xbrl.org/int/dim/arcrole/all") & isValidHypercube1 && compositor2.Equals("http://xbrl.org/int/dim/arcrole/notAll") & !closed2)  // 1st all & 2nd notAll not closed
                    if (!IsValidCombinationTwoHypercubes2(drs.ConsecutiveRelationshipsSets[0].HasHypercube, drs.ConsecutiveRelationshipsSets[1].HasHypercube, contextItem, drs))
                    {
                        log.Error("Validation error on instance: There are multiple hypercubes defined in a base set and the result of the combination invalid  . Hypercubes: " + drs.ConsecutiveRelationshipsSets[0].HasHypercube.Hypercube.Concept.Name + " - " + drs.ConsecutiveRelationshipsSets[1].HasHypercube.Hypercube.Concept.Name + ", Item:" + itemToValidate.Name + " Context:" + itemToValidate.ContextRefName);
                        return false;
                    }

                // This is the mirror case: the first hypercube is an open notAll and the second is
                // a valid all.
                if (compositor1.Equals("http://xbrl.org/int/dim/arcrole/notAll") && !closed1 && compositor2.Equals("http://xbrl.org/int/dim/arcrole/all") &  isValidHypercube2)   // 1st notAll opened & 2nd all
                    if (!IsValidCombinationTwoHypercubes2(drs.ConsecutiveRelationshipsSets[0].HasHypercube, drs.ConsecutiveRelationshipsSets[1].HasHypercube, contextItem, drs))
                    {
                        log.Error("Validation error on instance: There are multiple hypercubes defined in a base set and the result of the combination invalid  . Hypercubes: " + drs.ConsecutiveRelationshipsSets[0].HasHypercube.Hypercube.Concept.Name + " - " + drs.ConsecutiveRelationshipsSets[1].HasHypercube.Hypercube.Concept.Name + ", Item:" + itemToValidate.Name + " Context:" + itemToValidate.ContextRefName);
                        return false;
                    }
                // With two all hypercubes, the context must satisfy both.
                if (compositor1.Equals("http://xbrl.org/int/dim/arcrole/all") && compositor2.Equals("http://xbrl.org/int/dim/arcrole/all") & !(isValidHypercube1 & isValidHypercube2))  // 1st all & 2nd all
                    {
                        log.Error("Validation error on instance: There are multiple hypercubes defined in a base set and the result of the combination invalid  . Hypercubes: " + drs.ConsecutiveRelationshipsSets[0].HasHypercube.Hypercube.Concept.Name + " - " + drs.ConsecutiveRelationshipsSets[1].HasHypercube.Hypercube.Concept.Name + ", Item:" + itemToValidate.Name + " Context:" + itemToValidate.ContextRefName);
                        return false;
                    }

                // && binds tighter than ||, so this is two alternatives. In each, the all side is
                // unsatisfied while the notAll side is open.
                if (compositor1.Equals("http://xbrl.org/int/dim/arcrole/all") && !isValidHypercube1 && compositor2.Equals("http://xbrl.org/int/dim/arcrole/notAll") & !closed2
                   || compositor1.Equals("http://xbrl.org/int/dim/arcrole/notAll") && !closed1 && compositor2.Equals("http://xbrl.org/int/dim/arcrole/all") & !isValidHypercube2)  // 1st all & invalid & 2nd notAll 
                    {
                        log.Error("Validation error on instance: There are multiple hypercubes defined in a base set and the result of the combination invalid  . Hypercubes: " + drs.ConsecutiveRelationshipsSets[0].HasHypercube.Hypercube.Concept.Name + " - " + drs.ConsecutiveRelationshipsSets[1].HasHypercube.Hypercube.Concept.Name + ", Item:" + itemToValidate.Name + " Context:" + itemToValidate.ContextRefName);
                        return false;
                    }

                // With two notAll hypercubes, the fact fails if either one is satisfied.
                if (compositor1.Equals("http://xbrl.org/int/dim/arcrole/notAll") && compositor2.Equals("http://xbrl.org/int/dim/arcrole/notAll") & (isValidHypercube1 | isValidHypercube2))
                    {
                        log.Error("Validation error on instance: There are multiple hypercubes defined in a base set and the result of the combination invalid  . Hypercubes: " + drs.ConsecutiveRelationshipsSets[0].HasHypercube.Hypercube.Concept.Name + " - " + drs.ConsecutiveRelationshipsSets[1].HasHypercube.Hypercube.Concept.Name + ", Item:" + itemToValidate.Name + " Context:" + itemToValidate.ContextRefName);
                        return false;
                    }
            }

            return true;
        }


        /// <summary>
        /// Determines if the combination of two hypercubes is valid in a dimensional relationship set.
        /// </summary>
        /// <param name="hasHypercube1">The first hypercube.</param>
        /// <param name="hasHypercube2">The second hypercube.</param>
        /// <param name="context">The context where dimension values are defined.</param>
        /// <param name="drs">The dimensional relationship set containing the hypercubes.</param>
        /// <returns><c>true</c> if the combination is valid; otherwise, <c>false</c>.</returns>
        private bool IsValidCombinationTwoHypercubes2(HasHypercube hasHypercube1, HasHypercube hasHypercube2, Context context, DimensionalRelationshipSet drs)
        {
            // Only notAll sets are scanned. If any explicit member in the context names a member
            // of a notAll domain, the combination is rejected. Only local names are compared, so
            // namespaces play no part.
            foreach (var crs in drs.ConsecutiveRelationshipsSets)
            {
                List<List<Concept>> cartesianProductAll = new List<List<Concept>>();
                // The list is rebuilt for each relationship set, so members found under one notAll
                // set do not carry over to the next.
                if (crs.HasHypercube.Compositor.Equals("http://xbrl.org/int/dim/arcrole/notAll"))
                {
                    foreach (DimensionDomain dimensionDomain in crs.DimensionDomains)
                    {
                        cartesianProductAll.Add(GetMembersOfDomain(dimensionDomain.Domain, drs));
                    }

                    foreach (XElement explicitMember in context.ExplicitMembers)
                    {
                        string expMemberValue = explicitMember.Value;
                        // The value's prefix is resolved in the scope of the explicitMember
                        // element, but only the local name of the result is used below.
                        XName memberQN = explicitMember.GetNamespaceOfPrefix(GetPrefix(expMemberValue)) + GetLocalName(expMemberValue);

                        foreach (List<Concept> listConcept in cartesianProductAll)
                        {
                            foreach (Concept lc in listConcept)
                            {
                                if (lc.Name.Equals(memberQN.LocalName))
                                {

                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;

        }

        /// <summary>
        /// Determines if the combination of two hypercubes is valid in a dimensional relationship set.
        /// </summary>
        /// <param name="hasHypercube1">The first hypercube.</param>
        /// <param name="hasHypercube2">The second hypercube.</param>
        /// <param name="context">The context where dimension values are defined.</param>
        /// <param name="drs">The dimensional relationship set containing the hypercubes.</param>
        /// <returns><c>true</c> if the combination is valid; otherwise, <c>false</c>.</returns>
        private bool IsValidCombinationTwoHypercubes(HasHypercube hasHypercube1, HasHypercube hasHypercube2, Context context, DimensionalRelationshipSet drs)
        {
		    // Each product starts as a single empty combination. A CRS with a matching compositor
		    // replaces it, so when several sets share a compositor the last one wins.
		    IEnumerable<IEnumerable<Concept>> cartesianProductAll = new[] { Enumerable.Empty<Concept>() };
             IEnumerable<IEnumerable<Concept>> cartesianProductNotAll = new[] { Enumerable.Empty<Concept>() };
            foreach (var crs in drs.ConsecutiveRelationshipsSets)
            {
                List<List<Concept>> cartesianProductAll2 = new List<List<Concept>>();
                if (crs.HasHypercube.Compositor.Equals("http://xbrl.org/int/dim/arcrole/all"))
                {
                    foreach (DimensionDomain dimensionDomain in crs.DimensionDomains)
                    {
                        cartesianProductAll2.Add(GetMembersOfDomain(dimensionDomain.Domain, drs));
                    }
                    cartesianProductAll = cartesianProductAll2.CartesianProduct();
                }
                if (crs.HasHypercube.Compositor.Equals("http://xbrl.org/int/dim/arcrole/notAll"))
                {
                    foreach (DimensionDomain dimensionDomain in crs.DimensionDomains)
                    {
                        cartesianProductAll2.Add(GetMembersOfDomain(dimensionDomain.Domain, drs));
                    }
                    cartesianProductNotAll = cartesianProductAll2.CartesianProduct();
                }

            }
            // adding possible distinct combinations of cartesianProductAll and cartesianProductNotAll
            List<IEnumerable<Concept>> cartesianProductMembersAll = cartesianProductAll.ToList();
		            
			List<IEnumerable<Concept>> cartesianProductMembersNotAll = cartesianProductNotAll.ToList();

            List<List<Concept>> cartesianProductMembersAllList = ConvertToList(cartesianProductMembersAll);
            List<List<Concept>> cartesianProductMembersNotAllList = ConvertToList(cartesianProductMembersNotAll);

            // The loop walks a copy so that Remove on the original list does not change the
            // collection being enumerated.
            List<List<Concept>> cartesianProductMembersAllClone = new List<List<Concept>>(cartesianProductMembersAllList);

            foreach (var cartesianProductMemberAll in cartesianProductMembersAllClone)  // remove all isDefault all combinations in notAll
            {
                foreach (var cartesianProductMemberNotAll in cartesianProductMembersNotAllList)
                {
                    // An all-combination is dropped when it contains every member of some
                    // notAll-combination. For example, all {A, X} and notAll {X} intersect in {X},
                    // and 1 == 1 removes {A, X}.
                    if (cartesianProductMemberAll.Intersect(cartesianProductMemberNotAll).Count() == cartesianProductMemberNotAll.Count())
                    {
                        cartesianProductMembersAllList.Remove(cartesianProductMemberAll);
                    }

                    cartesianProductMemberNotAll.All(s => cartesianProductMemberAll.Contains(s));
                }
            }
            // Every explicit member must appear in at least one surviving all-combination. A
            // single missing member fails the whole context, and a context with no explicit
            // members passes.
            foreach (XElement explicitMember in context.ExplicitMembers)
            {
                string expMemberValue = explicitMember.Value;
                XName memberQN = explicitMember.GetNamespaceOfPrefix(GetPrefix(expMemberValue)) + GetLocalName(expMemberValue);

                bool isFoundMember = false;
                foreach (List<Concept> cartesianProductMemberAll in cartesianProductMembersAllList)
                {
                    foreach (Concept lc in cartesianProductMemberAll)
                    {
                        if (lc.Name.Equals(memberQN.LocalName))
                        {
                            isFoundMember = true;
                            break;
                        }
                    }
                    if (isFoundMember) break;
                }
                if (!isFoundMember)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This materialises each combination once, so the later Intersect, Contains and Remove
        /// calls work on stable lists rather than re-running the product.
        /// </summary>
        private static List<List<Concept>> ConvertToList(List<IEnumerable<Concept>> cartesianProductMembersAllClone)
        {
            List<List<Concept>> cartesianProductMembersAllRetorno = new List<List<Concept>>();

            foreach (var item in cartesianProductMembersAllClone)
            {
                cartesianProductMembersAllRetorno.Add(item.ToList());
            }
            return cartesianProductMembersAllRetorno;
        }

        /// <summary>
        /// Determines if a given hypercube is valid within a consecutive relationship set (CRS).
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <param name="crs">The consecutive relationship set containing the hypercube.</param>
        /// <returns><c>true</c> if the hypercube is valid; otherwise, <c>false</c>.</returns>
        private bool IsValidHypercube(Context context, ConsecutiveRelationshipsSet crs)
        {
            // The container is found by local name among all descendants of the context, and the
            // first segment or scenario wins.
            XElement segmentOrScenario = context.ContextElement.Descendants().Where(d => d.Name.LocalName.Equals(crs.HasHypercube.ContextElement)).FirstOrDefault();

            // When the expected container is missing but the other one is present, the dimensions
            // sit in the wrong container and the hypercube fails. When neither is present, the
            // count of child elements stays 0.
            if (segmentOrScenario == null)           // verify if the context element is not absent.
            {
                // Any value other than "scenario" is treated as segment, so the fallback looks for
                // scenario.
                string contextDifferent = (crs.HasHypercube.ContextElement == "scenario") ? "segment" : "scenario";
                segmentOrScenario = context.ContextElement.Descendants().Where(d => d.Name.LocalName.Equals(contextDifferent)).FirstOrDefault();
                if (segmentOrScenario != null)
                {
                    log.Warn("A dimension which should be in the contextElement(" + crs.HasHypercube.ContextElement + ") is instead in the other container(" + contextDifferent + ")");
                    return false;
                }
            }

            int numberOfElements = 0;
            if (segmentOrScenario != null)
                numberOfElements = segmentOrScenario.Elements().Count();    // number of elements (dimensions) in scenario/segment element

            Hypercube hypercube = crs.HasHypercube.Hypercube;

            List<Dimension> dimensionsInHypercube = GetDimensionsInHypercube(hypercube, crs);

            bool isEmptyHypercube = (dimensionsInHypercube.Count == 0) ? true : false;

            // This counts every dimension value in the context, not only those of this hypercube.
            // Defaults are then added for hypercube dimensions the context leaves out. For
            // example, one explicit member for D1 plus an omitted D2 that has a default gives 1 +
            // 1 = 2.
            var countDimensions = context.ExplicitMembers.Count + context.TypedMembers.Count;   // Quantity of elements dimension found in context

            countDimensions = countDimensions + InferNumberOfDimensionDefault(context, dimensionsInHypercube);

            // VALIDATION
            // case 1
            if (crs.HasHypercube.Closed && isEmptyHypercube && countDimensions == 0)   // closed but has no dimensions
            {
                return true;
            }
            // case 2
            if (!crs.HasHypercube.Closed && isEmptyHypercube)          // opened but has no dimensions
            {
                return true;
            }
            // case 3
            if (!crs.HasHypercube.Closed && !isEmptyHypercube && countDimensions == 0)  // opened but has no dimensions value
            {
                return false;
            }
            // case 4
            if ((crs.HasHypercube.Closed || !crs.HasHypercube.Closed) && isEmptyHypercube && countDimensions > 0)  // is open or close but has no dimensions and has values
            {
                log.Warn("Dimension values found in empty hypercube (" + crs.HasHypercube.Hypercube.Concept.Name + ")");
                return false;
            }
            // case 5
            if (crs.HasHypercube.Closed && !isEmptyHypercube && countDimensions > 0)   // is closed but has dimensions and has values
            {
                // A closed hypercube rejects a container that has more child elements than the
                // hypercube has dimensions.
                if (numberOfElements > dimensionsInHypercube.Count)
                {
                    log.Warn("Invalid because the hypercube (" + crs.HasHypercube.Hypercube.Concept.Name + ") is closed and an other element is found.");
                    return false;
                }
                // Each dimension is checked only when the count matches exactly. When the count is
                // greater, the closed case falls through to the final return true.
                if (countDimensions == dimensionsInHypercube.Count)                                                              // has same dimension
                {
                    foreach (Dimension dimension in dimensionsInHypercube)
                    {
                        bool isValidTypedDimension = true;
                        bool isValidExplicit = true;
                        if (dimension.DimensionType == "explicitDimension")
                        {
                            isValidExplicit = ValidateExplicitDimension(context, crs, dimension);
                        }
                        if (dimension.DimensionType == "typedDimension")
                        {
                            isValidTypedDimension = ValidateTypedDimension(context, crs, dimension);
                        }
                       
                        if (!isValidExplicit || !isValidTypedDimension)
                        {
                            return false;
                        }

                    }
                    return true;
                }
                else if (countDimensions < dimensionsInHypercube.Count)
                {
                    // one dimension in hypercube without value in the item, but may have default element to the dimension.
                    log.Warn("Invalid because is missing a reference to the other dimension.");
                    return false;
                }
            }
            // case 6 
            if (!crs.HasHypercube.Closed && !isEmptyHypercube && countDimensions > 0)  // is not closed and has at least one dimension and at least one value
            {
                // An open hypercube allows extra dimension values, so a count at or above the
                // dimension count is enough to check each dimension.
                if (countDimensions >= dimensionsInHypercube.Count)
                {
                    foreach (Dimension dimension in dimensionsInHypercube)
                    {
                        bool isValidTypedDimension = true;
                        bool isValidExplicit = true;
                        if (dimension.DimensionType == "explicitDimension")
                        {
                            isValidExplicit = ValidateExplicitDimension(context, crs, dimension);
                        }
                        if (dimension.DimensionType == "typedDimension")
                        {
                            isValidTypedDimension = ValidateTypedDimension(context, crs, dimension);
                        }

                        if (!isValidExplicit || !isValidTypedDimension)
                        {
                            return false;
                        }

                    }
                    return true;
                }
                else if (countDimensions < dimensionsInHypercube.Count)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates an explicit dimension in a context.
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <param name="crs">The consecutive relationship set containing the dimension.</param>
        /// <param name="dimension">The explicit dimension being validated.</param>
        /// <returns><c>true</c> if the explicit dimension is valid; otherwise, <c>false</c>.</returns>
        private bool ValidateExplicitDimension(Context context, ConsecutiveRelationshipsSet crs, Dimension dimension)
        {
            // Members are matched to the dimension by local name. One failing member ends the
            // check.
            bool isFoundExplicitMember = false;
            foreach (var explicitMember in context.ExplicitMembers)
            {
                string dimensionQN = (string)explicitMember.Attribute("dimension") ?? string.Empty;
                string dimensionName = GetLocalName(dimensionQN);
                if (dimension.Concept.Name.Equals(dimensionName))
                {
                    isFoundExplicitMember = true;
                    if (!IsValidExplicitDimension(dimension, context, explicitMember, crs))
                    {
                        return false;
                    }
                }
            }
            // A dimension the context leaves out is acceptable only when it has a default member.
            if (!isFoundExplicitMember && dimension.DefaultConcept == null)
            {
                return false;
            }

            // Whenever a default is declared, it must be among the usable members of the dimension
            // in this set, even if the context gives the dimension explicitly.
            if (dimension.DefaultConcept != null && !GetMembersOfDimension(dimension, crs).Contains(dimension.DefaultConcept))
            {
                log.Warn("Default value of concept(" + dimension.DefaultConcept.Name + ") are not present in the domain member in dimension(" + dimension.GetName().LocalName + ")");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates a typed dimension in a context.
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <param name="crs">The consecutive relationship set containing the dimension.</param>
        /// <param name="dimension">The typed dimension being validated.</param>
        /// <returns><c>true</c> if the typed dimension is valid; otherwise, <c>false</c>.</returns>
        private bool ValidateTypedDimension(Context context, ConsecutiveRelationshipsSet crs, Dimension dimension)
        {
            // Typed dimensions have no default here, so a typed dimension missing from the context
            // always fails.
            bool isFoundTyped = false;
            foreach (var typedMember in context.TypedMembers)
            {
                string dimensionQN = (string)typedMember.Attribute("dimension") ?? string.Empty;
                string dimensionName = GetLocalName(dimensionQN);
                if (dimension.Concept.Name.Equals(dimensionName))
                {
                    isFoundTyped = true;
                    if (!IsValidTypedDimension(context, typedMember, crs))
                    {
                        return false;
                    }
                }
            }
            if (!isFoundTyped)       // no anyone typed dimension founded in instance.
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if a dimension is present in a list of dimensions in the DRS.
        /// </summary>
        /// <param name="dimensionsInDRS">The list of dimensions in the DRS.</param>
        /// <param name="dimensionName">The name of the dimension to check.</param>
        /// <returns><c>true</c> if the dimension is found; otherwise, <c>false</c>.</returns>
        private bool IsInDRS(List<Dimension> dimensionsInDRS, string dimensionName)
        {
            foreach (var dimension in dimensionsInDRS)
            {
                if (dimension.Concept.Name.Equals(dimensionName)) return true;
            }
            return false;
        }

        /// <summary>
        /// Infers the number of dimensions with default values in a context.
        /// </summary>
        /// <param name="context">The context being checked.</param>
        /// <param name="dimensions">The list of dimensions to check.</param>
        /// <returns>The number of dimensions with default values.</returns>
        private int InferNumberOfDimensionDefault(Context context, List<Dimension> dimensions)
        {
            // A dimension counts as defaulted only when it has a default and no explicit member
            // names it. Typed members are not consulted.
            int numberOfDimensionDefaultMemberInContextItem = 0;
            foreach (var dim in dimensions)
            {
                if (dim.DefaultConcept != null)
                {
                    bool isExplicitMemberInContextItem = false;
                    foreach (var explicitMember in context.ExplicitMembers)
                    {
                        string dimensionQN = (string)explicitMember.Attribute("dimension") ?? string.Empty;
                        string dimensionName = GetLocalName(dimensionQN);
                        if (dim.GetName().LocalName.Equals(dimensionName))
                        {
                            isExplicitMemberInContextItem = true;
                            break;
                        }
                    }
                    if (!isExplicitMemberInContextItem)
                    {
                        numberOfDimensionDefaultMemberInContextItem++;
                    }
                }
            }
            return numberOfDimensionDefaultMemberInContextItem;
        }

        /// <summary>
        /// Retrieves the dimensions present in a specific hypercube.
        /// </summary>
        /// <param name="hypercube">The hypercube being evaluated.</param>
        /// <param name="crs">The consecutive relationship set containing the hypercube.</param>
        /// <returns>A list of dimensions in the hypercube.</returns>
        private List<Dimension> GetDimensionsInHypercube(Hypercube hypercube, ConsecutiveRelationshipsSet crs)
        {
            List<Dimension> dimensions = new List<Dimension>();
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
        /// Retrieves the domains and members of a specific dimension within a DRS.
        /// </summary>
        /// <param name="dimension">The dimension being evaluated.</param>
        /// <param name="drs">The dimensional relationship set containing the dimension.</param>
        /// <returns>A list of concepts that are domains or members of the dimension.</returns>
        private List<Concept> GetMembersInHypercube(Dimension dimension, DimensionalRelationshipSet drs)
        {
            // This gives the domain plus only its direct members, one level deep, across every set
            // in the DRS.
            List<Concept> concept = new List<Concept>();
            foreach (var crs in drs.ConsecutiveRelationshipsSets)
            {
                foreach (var dimDomain in crs.DimensionDomains)
                {
                    if (dimDomain.Dimension.Concept.Id.Equals(dimension.Concept.Id))
                    {
                        concept.Add(dimDomain.Domain.Concept);
                        foreach (var domainMember in crs.DomainMembers)
                        {
                            if (dimDomain.Domain.Concept.Id.Equals(domainMember.Domain.Id))
                            {
                                concept.Add(domainMember.Member);
                            }
                        }
                    }

                }
            }
            return concept;
        }

       
        /// <summary>
        /// Validates an explicit dimension member within a context.
        /// </summary>
        /// <param name="dimension">The dimension being validated.</param>
        /// <param name="context">The context being validated.</param>
        /// <param name="explicitMember">The explicit member element within the context.</param>
        /// <param name="crs">The consecutive relationship set containing the dimension.</param>
        /// <returns><c>true</c> if the explicit dimension is valid; otherwise, <c>false</c>.</returns>
        private bool IsValidExplicitDimension(Dimension dimension, Context context, XElement explicitMember, ConsecutiveRelationshipsSet crs)
        {

            // All four checks run before they are combined, so each one writes its own log entries
            // even when an earlier one has failed.
            bool isValidDimOnDefaultMember = IsValidDimensionOnDefaultMember(dimension, explicitMember);
            bool isValidExplicitDimMultipleValues = IsValidExplicitDimensionMultipleValues(context);
            bool isValidExplicitDimValues = IsValidExplicitDimensionValues(dimension, explicitMember, crs);
            bool isValidExplicitDimAttributes = IsValidExplicitDimensionAttributes(context, explicitMember, crs);

            return isValidDimOnDefaultMember && isValidExplicitDimMultipleValues && isValidExplicitDimValues && isValidExplicitDimAttributes;
        }

        /// <summary>
        /// Validates whether the explicit dimension value in a context is the default member.
        /// </summary>
        /// <param name="dimension">The dimension being validated.</param>
        /// <param name="explicitMember">The explicit member element within the context.</param>
        /// <returns><c>true</c> if the explicit dimension is not the default member; otherwise, <c>false</c>.</returns>
        private bool IsValidDimensionOnDefaultMember(Dimension dimension, XElement explicitMember)
        {

            if (dimension != null && dimension.DefaultConcept != null)
            {
                string dimensionAttribute = (string)explicitMember.Attribute("dimension") ?? string.Empty;
                XName dimensionQN = GetLocalName(dimensionAttribute);                    // return a XName of the value
                string expMemberValue = explicitMember.Value;
                XName memberQN = explicitMember.GetNamespaceOfPrefix(GetPrefix(expMemberValue)) + GetLocalName(expMemberValue);  // return a XName of the value
                // Both the dimension and the member are compared by local name only.
                if (dimensionQN.LocalName.Equals(dimension.Concept.Name) && dimension.DefaultConcept.Name.Equals(memberQN.LocalName))
                {
                    log.Warn("The default member of a dimension MUST NOT appear in a <context>. Dimension: " + dimension.DefaultConcept.Name + " and default member:" + memberQN.LocalName);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates if a context contains multiple values for the same dimension.
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <returns><c>true</c> if the context has valid values for dimensions; otherwise, <c>false</c>.</returns>
        private bool IsValidExplicitDimensionMultipleValues(Context context)
        {
            // Dimension attributes are compared as raw strings. Two prefixes bound to the same
            // namespace are therefore not seen as the same dimension, while the same string always
            // is. The reference check skips comparing an element with itself.
            foreach (var explicitMember in context.ExplicitMembers)
            {
                string dimensionA = (string)explicitMember.Attribute("dimension") ?? string.Empty;  // return a string of the qname

                foreach (var explicitMemberClone in context.ExplicitMembers)
                {
                    if (explicitMember != explicitMemberClone)
                    {
                        string dimensionB = (string)explicitMemberClone.Attribute("dimension") ?? string.Empty; // return a string of the qname
                        if (dimensionA.Equals(dimensionB))  // The same explicitMember found, should not have more than one and isn't the typedMember
                        {
                            log.Warn("A <context> MUST NOT contain more than one dimension value [Def, 15] for each dimension. Explicit Member: " + dimensionA);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates if the value of an explicit member is a member of its dimension.
        /// </summary>
        /// <param name="dimension">The dimension being validated.</param>
        /// <param name="explicitMember">The explicit member element within the context.</param>
        /// <param name="crs">The consecutive relationship set containing the dimension.</param>
        /// <returns><c>true</c> if the value is a member of the dimension; otherwise, <c>false</c>.</returns>
        private bool IsValidExplicitDimensionValues(Dimension dimension, XElement explicitMember, ConsecutiveRelationshipsSet crs)
        {


            string expMemberValue = explicitMember.Value;
            XName memberQN = explicitMember.GetNamespaceOfPrefix(GetPrefix(expMemberValue)) + GetLocalName(expMemberValue);  // return a XName of the value.

            List<Concept> concepts = GetMembersOfDimension(dimension, crs); // members of dimension informed

            foreach (var member in concepts)
            {
                if (member.Name.Equals(memberQN.LocalName))
                {
                    return true;
                }
            }

            // The warning is logged only for 'all'. Under 'notAll' a member outside the domain is
            // an expected outcome, so false is returned silently.
            if (crs.HasHypercube.Compositor == "http://xbrl.org/int/dim/arcrole/all")
            {
                log.Warn("A dimension value (" + memberQN.LocalName + ")  MUST be valid according to its Domain. Dimension: " + dimension.GetName());
            }

            return false;
        }


        /// <summary>
        /// Retrieves the members of a specific dimension within a dimensional relationship set (CRS).
        /// </summary>
        /// <param name="dimension">The dimension being evaluated.</param>
        /// <param name="crs">The consecutive relationship set containing the dimension.</param>
        /// <returns>A list of concepts that represent the members of the dimension.</returns>
        private List<Concept> GetMembersOfDimension(Dimension dimension, ConsecutiveRelationshipsSet crs)
        {

            // The domain itself is added only when the arc is usable and belongs to this
            // dimension.
            List<Concept> members = new List<Concept>();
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
                // Members whose domain-member arc is marked not usable are removed. List.Remove
                // drops only the first occurrence.
                if (!domainMember.Usable && members.Contains(domainMember.Member))
                {
                    members.Remove(domainMember.Member);
                }
            }

            return members;
        }

        /// <summary>
        /// Retrieves the members of a specific domain within a dimensional relationship set (CRS).
        /// </summary>
        /// <param name="domain">The domains being evaluated.</param>
        /// <param name="drs">The dimensional relationship set containing the domain.</param>
        /// <returns>A list of concepts that represent the members of the domain.</returns>
        private List<Concept> GetMembersOfDomain(Domain domain, DimensionalRelationshipSet drs)
        {

            List<Concept> members = new List<Concept>();
            foreach (var crs in drs.ConsecutiveRelationshipsSets)
            {
                // For 'all', only usable dimension-domain arcs contribute. For 'notAll', the
                // usable flag is ignored.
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
                        if (dimensionDomain.Domain.Concept.Id.Equals(domain.Concept.Id))  // not check if for is usable 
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
        /// Determines if a list of members contains a specific member.
        /// </summary>
        /// <param name="memberToVerify">The member to verify.</param>
        /// <param name="membersTemp">The list of members to check against.</param>
        /// <returns><c>true</c> if the list contains the member; otherwise, <c>false</c>.</returns>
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
        /// Recursively retrieves all descendant members of a given concept within a CRS.
        /// </summary>
        /// <param name="domain">The concept whose descendants are to be retrieved.</param>
        /// <param name="crs">The consecutive relationship set containing the concept.</param>
        /// <returns>A list of descendant concepts.</returns>
        private List<Concept> GetAllDescendents(Concept domain, ConsecutiveRelationshipsSet crs)
        {
            List<Concept> members = new List<Concept>();
            foreach (var domainMember in crs.DomainMembers)
            {
                // Only usable arcs are followed, so an unusable member and its whole subtree are
                // left out. A cycle among the domain-member arcs would make this recursion run
                // without end.
                if (domainMember.Usable && domainMember.Domain.Id.Equals(domain.Id))
                {
                    members.Add(domainMember.Member);
                    members.AddRange(GetAllDescendents(domainMember.Member, crs));
                }
            }

            return members;
        }

        /// <summary>
        /// Validates the attributes of an explicit dimension within an instance context.
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <param name="explicitMember">The XML element representing the explicit dimension member.</param>
        /// <param name="crs">The consecutive relationship set containing the hypercubes and dimensions.</param>
        /// <returns><c>true</c> if the explicit dimension attributes are valid; otherwise, <c>false</c>.</returns>
        private bool IsValidExplicitDimensionAttributes(Context context, XElement explicitMember, ConsecutiveRelationshipsSet crs)   // a)  The xbrldi:explicitMember element MUST have a dimension attribute [Sch] that MUST resolve to an xbrldt:explicitDimension.
        {

            string dimensionAttribute = (string)explicitMember.Attribute("dimension") ?? string.Empty;
            string dimensionName = GetLocalName(dimensionAttribute);

            List<Dimension> dimensionsInHypercube = GetDimensionsInHypercube(crs.HasHypercube.Hypercube, crs);

            foreach (var dimension in dimensionsInHypercube)
            {
                if (dimension.Concept.Name.Equals(dimensionName))
                {
                    return true;
                }
            }

            // As with explicit values, the warning is logged only for 'all' hypercubes.
            if (crs.HasHypercube.Compositor == "http://xbrl.org/int/dim/arcrole/all")
            {
                log.Warn("The @dimension attribute of xbrldi:explicitMember resolves to anything other than a explicit dimension declaration. Explicit Member: " + dimensionAttribute);
            }
            return false;
        }

        /// <summary>
        /// Validates a typed dimension member within the context of a consecutive relationship set (CRS).
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <param name="typedMember">The XML element representing the typed dimension member.</param>
        /// <param name="crs">The consecutive relationship set containing the hypercubes and dimensions.</param>
        /// <returns><c>true</c> if the typed dimension is valid; otherwise, <c>false</c>.</returns>
        private bool IsValidTypedDimension(Context context, XElement typedMember, ConsecutiveRelationshipsSet crs)
        {
            // All three checks are evaluated so that each one logs, and the results are combined
            // afterwards.
            bool isValidMultipleValues = IsValidTypedDimensionMultipleValues(context);
            bool isValidAttributes = IsValidTypedDimensionAttributes(context, typedMember, crs);
            bool isValidContents = IsValidTypedDimensionContents(typedMember, crs);

            return isValidMultipleValues && isValidAttributes && isValidContents;

        }

        /// <summary>
        /// Validates if a context contains multiple values for the same dimension.
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <returns><c>true</c> if the context has valid values for dimensions; otherwise, <c>false</c>.</returns>
        private bool IsValidTypedDimensionMultipleValues(Context context)
        {
            foreach (var typedMember in context.TypedMembers)
            {
                string dimensionA = (string)typedMember.Attribute("dimension") ?? string.Empty; // return a string of the qname

                foreach (var typedMemberClone in context.TypedMembers)
                {
                    if (typedMember != typedMemberClone)
                    {
                        string dimensionB = (string)typedMemberClone.Attribute("dimension") ?? string.Empty; // return a string of the qname
                        if (dimensionA.Equals(dimensionB))  // The same explicitMember found, should not have more than one and isn't the typedMember
                        {
                            log.Error("A <context> MUST NOT contain more than one dimension value [Def, 15] for each dimension. Typed Member: " + dimensionA);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates that the explicit members of a context resolve to dimensions and are not default values.
        /// </summary>
        /// <param name="context">The context being validated.</param>
        private void ValidateDefaultValueInInstance(Context context)
        {
            // A dimension attribute that matches no DTS dimension, or a member equal to the
            // dimension's default, marks the instance invalid. Matching is by local name.
            foreach (var explicitMember in context.ExplicitMembers)
            {
                string dimensionAttribute = (string)explicitMember.Attribute("dimension") ?? string.Empty; // return a string of the qname
                Dimension dimension = GetDimensionByName(GetLocalName(dimensionAttribute));   // return a string of the qname
                if (dimension == null)
                {
                    log.Error("Validation error on instance: The dimension attribute in the instance context(" + context.Id + ") resolves to anything other than an explicit dimension declaration");
                    dts.ValidatedInstance = false;
                }
                if (dimension != null && dimension.DefaultConcept != null && dimension.DefaultConcept.Name.Equals(GetLocalName(explicitMember.Value)))
                {
                    log.Error("Validation error on instance: Default values(" + explicitMember.Value + ") are present in the instance context(" + context.Id + ")");
                    dts.ValidatedInstance = false;
                }
            }
        }
        private void ValidateValueExplicitDimension(Context context)
        {
            foreach (var explicitMember in context.ExplicitMembers)
            {
                string qnameValue = GetLocalName(explicitMember.Value); // return string of the qname

                // The member value is looked up by local name alone, so any concept with that name
                // in the DTS satisfies the check.
                if (dts.GetConceptByName(qnameValue) == null)
                {
                    log.Error("The value(" + explicitMember.Value + ") of the xbrldi:explicitMember doesn't correspond to an element declaration in the DTS.");
                    dts.ValidatedInstance = false;
                }
            }
        }

        /// <summary>
        /// Validates the attributes of a typed dimension within an instance context.
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <param name="typedMember">The XML element representing the typed dimension member.</param>
        /// <param name="crs">The consecutive relationship set containing the hypercubes and dimensions.</param>
        /// <returns><c>true</c> if the typed dimension attributes are valid; otherwise, <c>false</c>.</returns>
        private bool IsValidTypedDimensionAttributes(Context context, XElement typedMember, ConsecutiveRelationshipsSet crs)   // @dimension attribute [Sch] must resolve to an xbrldt:typedDimension
        {
            string dimensionAttribute = (string)typedMember.Attribute("dimension") ?? string.Empty;
            string dimensionName = GetLocalName(dimensionAttribute);

            List<Dimension> dimensionsInHypercube = GetDimensionsInHypercube(crs.HasHypercube.Hypercube, crs);
            foreach (var dimension in dimensionsInHypercube)
            {
                if (dimension.Concept.Name.Equals(dimensionName))
                {
                    return true;
                }
            }

            if (crs.HasHypercube.Compositor == "http://xbrl.org/int/dim/arcrole/all")
            {
                log.Warn("The @dimension attribute of xbrldi:typedMember resolves to anything other than a typed dimension declaration. Typed Member: " + dimensionAttribute);
            }

            return false;
        }

        /// <summary>
        /// Validates the content of a typed dimension member against the element pointed to by its typedDomainRef.
        /// </summary>
        /// <param name="typedMember">The XML element representing the typed dimension member.</param>
        /// <param name="crs">The consecutive relationship set containing the hypercubes and dimensions.</param>
        /// <returns><c>true</c> if the typed dimension content is valid; otherwise, <c>false</c>.</returns>
        private bool IsValidTypedDimensionContents(XElement typedMember, ConsecutiveRelationshipsSet crs)
        {
            // This returns true as soon as the typed member holds a child named after the element
            // that any typed dimension of this set points to. That dimension need not be the one
            // named by the member's attribute.
            foreach (var hypercubeDimension in crs.HypercubeDimensions)
            {
                XmlAttribute typedDomainAttr = GetTypedDomainRef(hypercubeDimension.Dimension.Concept);
                if (typedDomainAttr != null)
                {
                    var elementFromTypedRef = new HyperlinkReference(typedDomainAttr.Value, AddressChanger);

                    var concept = dts.GetConceptByID(elementFromTypedRef.ElementId);

                    var typedMemberInInstance = typedMember.Elements().Where(e => e.Name.LocalName.Equals(concept.Name)).FirstOrDefault();
                    if (typedMemberInInstance != null)
                    {
                        return true;
                    }
                }
            }
            if (crs.HasHypercube.Compositor == "http://xbrl.org/int/dim/arcrole/all")
            {
                log.Warn("A typed dimension content  MUST be valid according to the element pointed to by the @xbrldt:typedDomainRef. Typed Dimension Content: " + typedMember.Name);
            }
            return false;
        }

        /// <summary>
        /// Verifies if the content of a typed dimension in a given context is valid according to the dimensional relationship sets (DRS).
        /// </summary>
        /// <param name="context">The context being validated.</param>
        /// <returns><c>true</c> if the typed dimension content is valid; otherwise, <c>false</c>.</returns>
        private bool IsValidDimensionContents(Context context)
        {
            // verifico no typed dimension contents
            foreach (var dimRelSet in dts.DtsDimension.DimensionalRelationshipSets)
            {
                // Across the whole DTS, the first typed dimension that matches one of the
                // context's typed members by name and content gives true. A context with no typed
                // members, or a DTS with no typed dimensions, ends in the warning and false.
                foreach (var cons in dimRelSet.ConsecutiveRelationshipsSets)
                {
                    foreach (var hyper in cons.HypercubeDimensions)
                    {
                        if (hyper.Dimension.DimensionType == "typedDimension")
                        {

                            XmlAttribute typedDomainAttr = GetTypedDomainRef(hyper.Dimension.Concept);

                            if (typedDomainAttr != null)
                            {
                                var elementFromTypedRef = new HyperlinkReference(typedDomainAttr.Value, AddressChanger);

                                var concept = dts.GetConceptByID(elementFromTypedRef.ElementId);

                                foreach (var typedMember in context.TypedMembers)
                                {
                                    string dimensionAttribute = (string)typedMember.Attribute("dimension") ?? string.Empty; // return a string of the qname
                                    typedMember.GetNamespaceOfPrefix(GetPrefix(dimensionAttribute)); // resolves the namespace of the typedMember
                                    if (hyper.Dimension.GetName().LocalName.Equals(GetLocalName(dimensionAttribute)))
                                    {
                                        var typedMemberInInstance = typedMember.Elements().Where(e => e.Name.LocalName.Equals(concept.Name)).FirstOrDefault();
                                        if (typedMemberInInstance != null)
                                        {
                                            return true;
                                        }
                                    }
                                }

                            }

                        }
                    }
                }
            }
            log.Warn("A typed dimension content  MUST be valid according to the element pointed to by the @xbrldt:typedDomainRef.");
            return false;
        }

        /// <summary>
        /// Recupero os membros de acordo com os domínios informados
        /// </summary>
        private List<Concept> GetMembersByDomain(Domain domain)
        {

            List<Concept> memberList = new List<Concept>();

            foreach (var roleURI in dts.DtsDimension.DomainMemberBaseSets.Keys)
            {
                foreach (var dmbs in dts.DtsDimension.DomainMemberBaseSets[roleURI])
                {
                    foreach (var dm in dmbs.DomainMembers)
                    {
                        if (dm.Domain == domain.Concept)
                        {
                            memberList.Add(dm.Member);
                        }
                    }
                }
            }
            return memberList;
        }

        /// <summary>
        /// Returns the local name of a qname.
        /// </summary>
        /// <param name="dimensionQN">The qname to check.</param>
        /// <returns>Local name of the qname.</returns>
        private string GetLocalName(string dimensionQN)
        {

            // Only the text after the first colon is used. "p:Name" gives "Name", "Name" gives
            // "Name", and "a:b:c" gives "b". The result is trimmed.
            string[] splitDimension = dimensionQN.Split(':');
            if (splitDimension.Count() > 1)
            {
                return splitDimension[1].Trim();
            }
            else
            {
                return splitDimension[0].Trim();
            }
        }

        /// <summary>
        /// Returns the prefix of a qname.
        /// </summary>
        /// <param name="dimensionQN">The qname to check.</param>
        /// <returns>Prefix of the qname.</returns>
        private string GetPrefix(string dimensionQN)
        {

            // Without a colon, the prefix is the empty string. Unlike the local name, the result
            // is not trimmed.
            string[] splitDimension = dimensionQN.Split(':');
            if (splitDimension.Count() > 1)
            {
                return splitDimension[0];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns a dimension by its name, from the DTS
        /// </summary>
        /// <param name="name">Name of dimension searched.</param>
        /// <returns>Dimension object founded.</returns>
        private Dimension GetDimensionByName(string name)
        {
            // Lookup is by concept name, and the first dimension with that name is returned. Null
            // means no dimension has the name.
            foreach (var dimension in dts.DtsDimension.Dimensions)
            {
                if (dimension.Concept.Name.Equals(name))
                {
                    return dimension;
                }
            }
            return null;
        }

        private static XmlAttribute GetTypedDomainRef(Concept conceptFrom)
        {
            XmlAttribute typedDomainRef = null;
            if (conceptFrom.SchemaElement.UnhandledAttributes != null)
            {
                foreach (XmlAttribute xmlAttribute in conceptFrom.SchemaElement.UnhandledAttributes)
                {
                    // The attribute is matched by its literal qualified name, so a different
                    // prefix for the same namespace is not found. If several match, the last one
                    // is kept.
                    if (xmlAttribute.Name.Equals(@"xbrldt:typedDomainRef"))
                    {
                        typedDomainRef = xmlAttribute;
                    }
                }
            }
            return typedDomainRef;
        }

    }


}
