/*
 * Decides whether two facts, each bound to a fact variable of the same assertion or formula, agree
 * on every aspect that neither variable's filters cover. A fallback value on either side is
 * accepted without any check. Otherwise concept, unit and period are compared in that order,
 * unless either variable covers "all". Dimensions are then compared whenever the variable set uses
 * the dimensional aspect model. Each check returns false at the first disagreement, so later
 * checks run only if earlier ones pass. An explicit dimension present on just one side is compared
 * against the default member looked up in the DTS, while an uncovered typed dimension present on
 * just one side fails the match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.ImplicitFilter {
    public class AspectMatcher {
        /// <summary>
        /// Used only to look up default members of explicit dimensions that one of the two contexts
        /// lacks.
        /// </summary>
        readonly DTS dts;
        /// <summary>
        /// Four-level map keyed by fact, variable, fact and variable, holding a flag; in this class
        /// it is only created and cleared.
        /// </summary>
        protected Dictionary<FactItem, Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>> PairsFactsSuitableDict2 = new Dictionary<FactItem, Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>>();
        public AspectMatcher(DTS dts) {
            this.dts = dts;
            PairsFactsSuitableDict2 = new Dictionary<FactItem, Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>>();
        }

        public void Clear() {
            PairsFactsSuitableDict2.Clear();
            // The field stays null afterwards, so a second Clear on the same instance throws
            // NullReferenceException.
            PairsFactsSuitableDict2 = null;
        }

        public bool MatchUncoveredAspect(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2) {
            if (item1.IsFallback || item2.IsFallback) return true;
            return MatchUncoveredAspectInternal(item1, item2, assertionOrFormula, factVariable1, factVariable2);
        }

        /// <summary>
        /// Same test without the fallback shortcut, reachable from inside the assembly.
        /// </summary>
        internal bool MatchUncoveredAspectInternal(FactItem item1, FactItem item2, VariableSet assertionOrFormula, FactVariable factVariable1, FactVariable factVariable2) {
            // If either variable covers "all", concept, unit and period are not compared at all,
            // but dimensions still are when the model is dimensional.
            bool is1UncoveredAll = factVariable1.AspectsCoveredInFilter.Contains("all");
            bool is2UncoveredAll = factVariable2.AspectsCoveredInFilter.Contains("all");
            if (!is1UncoveredAll && !is2UncoveredAll) {
                if (!MatchConcept(item1, item2, factVariable1, factVariable2)) return false;
                if (!MatchUnit(item1, item2, factVariable1, factVariable2)) return false;
                if (!MatchPeriod(item1, item2, factVariable1, factVariable2)) return false;
            }
            // Under a non-dimensional aspect model, dimensions are never compared.
            if (assertionOrFormula.IsAspectModelDimensional && !MatchDimension(item1, item2, factVariable1, factVariable2)) return false;
            return true;
        }

        /// <summary>
        /// If either variable covers "period", the comparison is switched off. Otherwise the two
        /// context period elements must be equal as XML, so the test is on element names,
        /// attributes and text, not on parsed dates.
        /// </summary>
        private bool MatchPeriod(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2) {
            bool isPeriodCoveredItem1 = IsAspectCovered(factVariable1, "period");
            bool isPeriodCoveredItem2 = IsAspectCovered(factVariable2, "period");
            if (isPeriodCoveredItem1 || isPeriodCoveredItem2 || XNode.DeepEquals(itemToCompare1.ContextRef.PeriodElement, itemToCompare2.ContextRef.PeriodElement)) return true;
            return false;
        }

        /// <summary>
        /// Concepts are compared by Id unless either variable covers "concept".
        /// </summary>
        private bool MatchConcept(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2) {
            bool isConceptCoveredItem1 = IsAspectCovered(factVariable1, "concept");
            bool isConceptCoveredItem2 = IsAspectCovered(factVariable2, "concept");
            return isConceptCoveredItem1 || isConceptCoveredItem2 || itemToCompare1.Concept.Id.Equals(itemToCompare2.Concept.Id);
        }

        private bool MatchDimension(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2) {
            if (!CompareExplicitDimensionAspect(factVariable1, factVariable2, itemToCompare1, itemToCompare2)) return false;
            if (!CompareTypedDimensionAspect(factVariable1, factVariable2, itemToCompare1, itemToCompare2)) return false;
            return true;
        }

        private bool IsAspectCovered(FactVariable factVariable, string aspect) {
            if (factVariable.AspectsCoveredInFilter.Contains(aspect)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unit matters only when neither variable covers "unit". Two numeric concepts need equal
        /// units, a numeric and a non-numeric concept never match, and two non-numeric concepts
        /// always match.
        /// </summary>
        private bool MatchUnit(FactItem itemToCompare1, FactItem itemToCompare2, FactVariable factVariable1, FactVariable factVariable2) {
            bool isUnitCoveredItem1 = IsAspectCovered(factVariable1, "unit");
            bool isUnitCoveredItem2 = IsAspectCovered(factVariable2, "unit");
            if (!isUnitCoveredItem1 && !isUnitCoveredItem2) {
                bool isNumeric1 = itemToCompare1.Concept.IsNumeric;
                bool isNumeric2 = itemToCompare2.Concept.IsNumeric;
                if (isNumeric1 && isNumeric2) {
                    if (!itemToCompare1.UnitEquals(itemToCompare2)) return false;
                } else if (isNumeric1 && !isNumeric2) {
                    return false;
                } else if (!isNumeric1 && isNumeric2) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares typed dimension members. After the swap, the outer loop walks the longer list,
        /// and the shorter list's dimension names are tracked in typedDimensionItem2. Each name is
        /// crossed off when it is matched or found covered, so whatever is left at the end exists
        /// only in the shorter context. There is no default member here, so an uncovered typed
        /// dimension missing on one side fails the match.
        /// </summary>
        private bool CompareTypedDimensionAspect(FactVariable factVariable1, FactVariable factVariable2, FactItem itemToCompare1, FactItem itemToCompare2) {
            Context contextItemToCompare1 = itemToCompare1.ContextRef;
            Context contextItemToCompare2 = itemToCompare2.ContextRef;
            List<XElement> typedMembersItem1 = contextItemToCompare1.TypedMembers;
            List<XElement> typedMembersItem2 = contextItemToCompare2.TypedMembers;
            // check the number of the typed dimension
            if ((typedMembersItem1.Count == 0) && (typedMembersItem2.Count == 0)) return true;
            // Swaps by count so the first list is the longer one; for example, with 1 and 3
            // members, the 3-member list becomes typedMembersItem1. The variables are not swapped,
            // which is harmless because every gate below tests both of them.
            if (typedMembersItem1.Count < typedMembersItem2.Count) {
                typedMembersItem1 = itemToCompare2.ContextRef.TypedMembers;
                typedMembersItem2 = itemToCompare1.ContextRef.TypedMembers;
            }
            // check the type of the typed dimension
            List<string> typedDimensionItem2 = new List<string>();
            foreach (XElement typedMemberOfItem2 in typedMembersItem2) {
                string dimensionNameOfTypedItem2 = (string)typedMemberOfItem2.Attribute("dimension") ?? string.Empty;
                typedDimensionItem2.Add(dimensionNameOfTypedItem2);
            }
            foreach (XElement typedMemberOfItem1 in typedMembersItem1) {
                string dimensionNameOfTypedItem1 = (string)typedMemberOfItem1.Attribute("dimension") ?? string.Empty;
                // Gate used throughout both dimension methods: a dimension is compared only when
                // both variables leave it uncovered. For one variable, covering "dimensions" with
                // empty include and exclude lists covers every dimension. Otherwise a dimension is
                // uncovered when it is not in the include list and either the exclude list is
                // empty or it is in that list. Example: include {A} with no excludes leaves B
                // uncovered and A covered; exclude {C} with no includes leaves only C uncovered.
                if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() || !factVariable1.AspectsCoveredInFilter.Contains("dimensions")) {
                    if (!factVariable1.AspectIncludeDimension.Contains(dimensionNameOfTypedItem1) && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimensionNameOfTypedItem1))) {
                        if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() || !factVariable2.AspectsCoveredInFilter.Contains("dimensions")) {
                            if (!factVariable2.AspectIncludeDimension.Contains(dimensionNameOfTypedItem1) && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimensionNameOfTypedItem1))) {
                                // Looks for a member of the same dimension on the shorter side;
                                // once found, its name is crossed off the leftover list.
                                bool foundDimension = false;
                                foreach (XElement typedMemberOfItem2 in typedMembersItem2) {
                                    string dimensionNameOfTypedItem2 = (string)typedMemberOfItem2.Attribute("dimension") ?? string.Empty;
                                    if (dimensionNameOfTypedItem1 == dimensionNameOfTypedItem2) {
                                        foundDimension = true;
                                        typedDimensionItem2.Remove(dimensionNameOfTypedItem2);
                                        // The gate repeats with the matched name, which equals the
                                        // outer one, so members reaching DeepEquals are those
                                        // already found uncovered. They must be equal as XML,
                                        // including the dimension attribute and the typed value.
                                        if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() || !factVariable1.AspectsCoveredInFilter.Contains("dimensions")) {
                                            if (!factVariable1.AspectIncludeDimension.Contains(dimensionNameOfTypedItem2) && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimensionNameOfTypedItem2))) {
                                                if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() || !factVariable2.AspectsCoveredInFilter.Contains("dimensions")) {
                                                    if (!factVariable2.AspectIncludeDimension.Contains(dimensionNameOfTypedItem2) && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimensionNameOfTypedItem2))) {
                                                        if (!XNode.DeepEquals(typedMemberOfItem1, typedMemberOfItem2)) {
                                                            return false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // An uncovered typed dimension with no counterpart in the shorter
                                // context fails the match.
                                if (foundDimension) continue;
                                return false;
                            }
                        }
                    }
                }
                // Reached when the dimension is covered for at least one variable; dropping its
                // name keeps it from being judged again below.
                typedDimensionItem2.Remove(dimensionNameOfTypedItem1);
            }
            // Names still listed are typed dimensions found only in the shorter context; any that
            // both variables leave uncovered fails the match.
            if (typedDimensionItem2.Count > 0) {
                foreach (string ns in typedDimensionItem2) {
                    if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() || !factVariable1.AspectsCoveredInFilter.Contains("dimensions")) {
                        if (!factVariable1.AspectIncludeDimension.Contains(ns) && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(ns))) {
                            if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() || !factVariable2.AspectsCoveredInFilter.Contains("dimensions")) {
                                if (!factVariable2.AspectIncludeDimension.Contains(ns) && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(ns))) {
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
        /// Compares explicit dimension members using the same swap, leftover list and coverage gate
        /// as the typed comparison. The difference is that a dimension missing on one side is
        /// compared against the DTS default member instead of failing outright. Example: contexts
        /// {A=x, B=y} and {A=x}. A matches as equal XML; B is missing on the shorter side, so y is
        /// checked against the default of B for itemToCompare1's concept, and the pair matches if
        /// they are equal.
        /// </summary>
        private bool CompareExplicitDimensionAspect(FactVariable factVariable1, FactVariable factVariable2, FactItem itemToCompare1, FactItem itemToCompare2) {
            Context contextItemToCompare1 = itemToCompare1.ContextRef;
            Context contextItemToCompare2 = itemToCompare2.ContextRef;
            List<XElement> explicitMembersItem1 = contextItemToCompare1.ExplicitMembers;
            List<XElement> explicitMembersItem2 = contextItemToCompare2.ExplicitMembers;
            // check the number of the explicit dimension
            if ((explicitMembersItem1.Count == 0) && (explicitMembersItem2.Count == 0)) return true;
            if (explicitMembersItem1.Count < explicitMembersItem2.Count) {
                explicitMembersItem1 = itemToCompare2.ContextRef.ExplicitMembers;
                explicitMembersItem2 = itemToCompare1.ContextRef.ExplicitMembers;
            }
            // check the type of the explicit dimension
            List<string> explicitDimensionItem2 = new List<string>();
            foreach (XElement explicitMemberOfItem2 in explicitMembersItem2) {
                string dimensionNameOfExplicitItem2 = (string)explicitMemberOfItem2.Attribute("dimension") ?? string.Empty;
                explicitDimensionItem2.Add(dimensionNameOfExplicitItem2);
            }
            foreach (XElement explicitMemberOfItem1 in explicitMembersItem1) {
                string dimensionNameOfExplicitItem1 = (string)explicitMemberOfItem1.Attribute("dimension") ?? string.Empty;
                bool foundDimension = false;
                foreach (XElement explicitMemberOfItem2 in explicitMembersItem2) {
                    string dimensionNameOfExplicitItem2 = (string)explicitMemberOfItem2.Attribute("dimension") ?? string.Empty;
                    if (dimensionNameOfExplicitItem1 == dimensionNameOfExplicitItem2) {
                        foundDimension = true;
                        //hasAspectCovered
                        if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() || !factVariable1.AspectsCoveredInFilter.Contains("dimensions")) {
                            if (!factVariable1.AspectIncludeDimension.Contains(dimensionNameOfExplicitItem1) && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimensionNameOfExplicitItem1))) {
                                if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() || !factVariable2.AspectsCoveredInFilter.Contains("dimensions")) {
                                    if (!factVariable2.AspectIncludeDimension.Contains(dimensionNameOfExplicitItem1) && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimensionNameOfExplicitItem1))) {
                                        // Both members are compared as whole XML elements, so the
                                        // same member QName written with different prefixes does
                                        // not match.
                                        if (!XNode.DeepEquals(explicitMemberOfItem1, explicitMemberOfItem2)) {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        explicitDimensionItem2.Remove(dimensionNameOfExplicitItem1);
                    }
                }
                // The longer side has a dimension the shorter one lacks. If both variables leave
                // it uncovered, its member text must equal the default for that dimension, looked
                // up with itemToCompare1's concept; otherwise the pair fails.
                if (!foundDimension) {
                    if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() || !factVariable1.AspectsCoveredInFilter.Contains("dimensions")) {
                        if (!factVariable1.AspectIncludeDimension.Contains(dimensionNameOfExplicitItem1) && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimensionNameOfExplicitItem1))) {
                            if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() || !factVariable2.AspectsCoveredInFilter.Contains("dimensions")) {
                                if (!factVariable2.AspectIncludeDimension.Contains(dimensionNameOfExplicitItem1) && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimensionNameOfExplicitItem1))) {
                                    if (explicitMemberOfItem1.Value != dts.GetDimensionValueDefault(itemToCompare1.Concept, dimensionNameOfExplicitItem1)) {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    explicitDimensionItem2.Remove(dimensionNameOfExplicitItem1);
                }
            }
            // Leftovers are dimensions that only the shorter side has. Each one both variables
            // leave uncovered is compared with the DTS default, looked up here by dimension name
            // alone.
            if (explicitDimensionItem2.Count() > 0) {
                foreach(var explicitMemberOfItem2 in explicitMembersItem2) {
                    var dimensionNameOfExplicitItem2 = (string)explicitMemberOfItem2.Attribute("dimension") ?? string.Empty;
                    foreach(var explicitDimension in explicitDimensionItem2) {
                        if (explicitDimension == dimensionNameOfExplicitItem2) {
                            if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() || !factVariable1.AspectsCoveredInFilter.Contains("dimensions")) {
                                if (!factVariable1.AspectIncludeDimension.Contains(dimensionNameOfExplicitItem2) && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(dimensionNameOfExplicitItem2))) {
                                    if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() || !factVariable2.AspectsCoveredInFilter.Contains("dimensions")) {
                                        if (!factVariable2.AspectIncludeDimension.Contains(dimensionNameOfExplicitItem2) && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(dimensionNameOfExplicitItem2))) {
                                            if (explicitMemberOfItem2.Value != dts.GetDimensionValueDefault(dimensionNameOfExplicitItem2)) {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Every leftover name that both variables leave uncovered fails the match here.
            if (explicitDimensionItem2.Count() > 0) {
                foreach(var explicitDimension in explicitDimensionItem2) {
                    if (factVariable1.AspectIncludeDimension.Any() || factVariable1.AspectExcludeDimension.Any() || !factVariable1.AspectsCoveredInFilter.Contains("dimensions")) {
                        if (!factVariable1.AspectIncludeDimension.Contains(explicitDimension) && (!factVariable1.AspectExcludeDimension.Any() || factVariable1.AspectExcludeDimension.Contains(explicitDimension))) {
                            if (factVariable2.AspectIncludeDimension.Any() || factVariable2.AspectExcludeDimension.Any() || !factVariable2.AspectsCoveredInFilter.Contains("dimensions")) {
                                if (!factVariable2.AspectIncludeDimension.Contains(explicitDimension) && (!factVariable2.AspectExcludeDimension.Any() || factVariable2.AspectExcludeDimension.Contains(explicitDimension))) {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
