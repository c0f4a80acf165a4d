/*
 * Decides whether two facts bound to two fact variables agree on every aspect neither variable
 * covers, and defines value objects that stand for a fact's aspects in equality, hashing and
 * ordering. AspectMatcher narrows its inputs to Fact and FactVariable. It then checks concept,
 * unit and period unless either variable covers all aspects, and checks explicit and typed
 * dimensions when the variable set uses the dimensional aspect model. An explicit dimension
 * missing from one fact can still match when the other fact carries the taxonomy's default member.
 * FactAspects keeps FactAspect instances sorted so two sets compare position by position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.Instance;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet.ImplicitFilter {

    /// <summary>
    /// Stateless matcher; each call compares one pair of facts and keeps no state between calls.
    /// </summary>
    public static class AspectMatcher {

        /// <summary>
        /// Returns true without comparing anything when either variable is not a FactVariable or
        /// either item is not a Fact, so only fact-to-fact pairs can be rejected. Dimensions are
        /// compared only when the variable set's aspect model is exactly the string "dimensional".
        /// </summary>
        public static bool MatchUncoveredAspect(IFactItem item1, IFactItem item2, Variable variable1, Variable variable2, VariableSet variableSet) {
            if (!(variable1 is FactVariable factVariable1)) return true;
            if (!(variable2 is FactVariable factVariable2)) return true;
            if (!(item1 is Fact fact1)) return true;
            if (!(item2 is Fact fact2)) return true;
            return MatchUncoveredAspect(fact1, fact2, factVariable1, factVariable2, "dimensional".Equals(variableSet.getAspectModel()), variableSet.Taxonomy);
        }
        /// <summary>
        /// Concept, unit and period are checked only when neither variable covers all aspects,
        /// while the dimension check runs whenever checkDimensions is true, regardless of that
        /// test. Checks run in the order concept, unit, period, dimensions, and the first mismatch
        /// returns false.
        /// </summary>
        public static bool MatchUncoveredAspect(Fact item1, Fact item2, FactVariable factVariable1, FactVariable factVariable2, bool checkDimensions, ITaxonomyXBRL taxonomyXBRL) {
            var covered1 = factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.all);
            var covered2 = factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.all);
            if (!covered1 && !covered2) {
                if (!matchConcept(item1, item2, factVariable1, factVariable2)) {
                    return false;
                }
                if (!MatchUnit(item1, item2, factVariable1, factVariable2)) {
                    return false;
                }
                if (!MatchPeriod(item1, item2, factVariable1, factVariable2)) {
                    return false;
                }
            }
            if (checkDimensions) {
                if (!MatchDimension(item1, item2, factVariable1, factVariable2, taxonomyXBRL)) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Covering the concept on either variable is enough to skip the comparison; otherwise the
        /// two facts' QNames must be equal.
        /// </summary>
        private static bool matchConcept(Fact item1, Fact item2, FactVariable factVariable1, FactVariable factVariable2) {
            var concept1 = IsAspectCovered(factVariable1, AspectCoverAspectEnum.concept);
            var concept2 = IsAspectCovered(factVariable2, AspectCoverAspectEnum.concept);
            return concept1 || concept2 || item1.Qname.Equals(item2.Qname);
        }
        private static bool IsAspectCovered(FactVariable factVariable, AspectCoverAspectEnum aspect) {
            return factVariable.AspectsCovered.Contains(aspect);
        }
        /// <summary>
        /// Same pattern as the concept check: either variable covering the period makes it pass,
        /// otherwise the two contexts' periods must be equal by Period.Equals.
        /// </summary>
        private static bool MatchPeriod(Fact item1, Fact item2, FactVariable factVariable1, FactVariable factVariable2) {
            var period1 = IsAspectCovered(factVariable1, AspectCoverAspectEnum.period);
            var period2 = IsAspectCovered(factVariable2, AspectCoverAspectEnum.period);
            return period1 || period2 || item1.Context.Period.Equals(item2.Context.Period);
        }
        /// <summary>
        /// When neither variable covers the unit, two numeric facts need equal units, a numeric
        /// fact never matches a non-numeric one, and two non-numeric facts match because neither
        /// has a unit to compare. If either variable covers the unit, the result is true.
        /// </summary>
        private static bool MatchUnit(Fact item1, Fact item2, FactVariable factVariable1, FactVariable factVariable2) {
            var unit1 = IsAspectCovered(factVariable1, AspectCoverAspectEnum.unit);
            var unit2 = IsAspectCovered(factVariable2, AspectCoverAspectEnum.unit);
            if (!unit1 && !unit2) {
                if (item1.IsNumeric && item2.IsNumeric) {
                    return item1.Unit.Equals(item2.Unit);
                } else if (item1.IsNumeric && (!item2.IsNumeric)) {
                    return false;
                } else if (item2.IsNumeric && (!item1.IsNumeric)) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Skipped entirely when neither context has any dimension members. Explicit members are
        /// compared first, then typed members, and both must succeed.
        /// </summary>
        private static bool MatchDimension(Fact item1, Fact item2, FactVariable factVariable1, FactVariable factVariable2, ITaxonomyXBRL taxonomyXBRL) {
            var dimensionMembers1 = item1.Context.DimensionMembers;
            var dimensionMembers2 = item2.Context.DimensionMembers;
            if ((dimensionMembers1.Any() || dimensionMembers2.Any())) {
                if (!CompareExplicitDimensionAspect(item1, item2, factVariable1, factVariable2, taxonomyXBRL)) {
                    return false;
                }
                if (!CompareTypedDimensionAspect(item1, item2, factVariable1, factVariable2)) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Pairs typed dimension members by dimension QName and requires an equal member for every
        /// dimension that is uncovered for both variables. Unlike the explicit comparison, a typed
        /// dimension present on only one fact has no default member to fall back on.
        /// </summary>
        private static bool CompareTypedDimensionAspect(Fact item1, Fact item2, FactVariable factVariable1, FactVariable factVariable2) {
            // compare typed dimension
            var dimensionTypedMembers1 = item1.Context.DimensionTypedMembers;
            var dimensionTypedMembers2 = item2.Context.DimensionTypedMembers;
            // Puts the longer list in dimensionTypedMembers1. The variables are not swapped, which
            // leaves results unchanged because every coverage test below requires the same
            // condition on both variables.
            if ((dimensionTypedMembers1.Any() || dimensionTypedMembers2.Any())) {
                if (dimensionTypedMembers1.Count < dimensionTypedMembers2.Count) {
                    dimensionTypedMembers1 = item2.Context.DimensionTypedMembers;
                    dimensionTypedMembers2 = item1.Context.DimensionTypedMembers;
                }
                // Starts as the dimensions of the shorter list; each one seen from the longer list
                // is removed, so what is left at the end appears only on the shorter fact.
                var remainImplicitDimension = new HashSet<XmlQualifiedName>();
                foreach (var dimensionTyped in dimensionTypedMembers2) {
                    remainImplicitDimension.Add(dimensionTyped.Dimension);
                }
                foreach (var dimensionTyped1 in dimensionTypedMembers1) {
                    var dimensionUsed = dimensionTyped1.Dimension;
                    // A dimension counts as uncovered for a variable when the variable has an
                    // include or exclude list or does not cover dimensions, the dimension is not
                    // in the include list, and either the exclude list is empty or contains it.
                    // Example: covering dimensions with no lists leaves nothing uncovered; an
                    // exclude list of {D} leaves only D uncovered; no lists and no dimension
                    // coverage leaves every dimension uncovered. The value is compared only when
                    // the dimension is uncovered for both variables.
                    if (factVariable1.AspectIncludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Any() || !factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                        if (!factVariable1.AspectIncludeDimensions.Contains(dimensionUsed)) {
                            if (!factVariable1.AspectExcludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Contains(dimensionUsed)) {
                                if (factVariable2.AspectIncludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Any() || !factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                    if (!factVariable2.AspectIncludeDimensions.Contains(dimensionUsed)) {
                                        if (!factVariable2.AspectExcludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Contains(dimensionUsed)) {
                                            var matched = false;
                                            foreach (var dimensionTyped2 in dimensionTypedMembers2) {
                                                var dim2 = dimensionTyped2.Dimension;
                                                // The uncovered dimension must appear on the other
                                                // fact; finding it also removes it from the leftover
                                                // set.
                                                if (dimensionUsed.Equals(dim2)) {
                                                    matched = true;
                                                    remainImplicitDimension.Remove(dim2);
                                                    // dim2 equals dimensionUsed here, so this test has
                                                    // the same outcome as the one above it; the two
                                                    // typed members must then be equal.
                                                    if (factVariable1.AspectIncludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Any() || !factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                                        if (!factVariable1.AspectIncludeDimensions.Contains(dim2)) {
                                                            if (!factVariable1.AspectExcludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Contains(dim2)) {
                                                                if (factVariable2.AspectIncludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Any() || !factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                                                    if (!factVariable2.AspectIncludeDimensions.Contains(dim2)) {
                                                                        if (!factVariable2.AspectExcludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Contains(dim2)) {
                                                                            if (!dimensionTyped1.Equals(dimensionTyped2)) {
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
                                            // A typed dimension uncovered for both variables but
                                            // absent from the other fact rejects the pair.
                                            if (!matched) {
                                                return false;
                                            }
                                            // Skips the removal below, since a matched dimension
                                            // was already removed inside the search loop.
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Dimensions covered by either variable are removed without comparing their
                    // values.
                    remainImplicitDimension.Remove(dimensionUsed);
                }
                // Any dimension found only on the shorter fact that is uncovered for both
                // variables rejects the pair.
                if (remainImplicitDimension.Count > 0) {
                    foreach (var dim2 in remainImplicitDimension) {
                        if (factVariable1.AspectIncludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Any() || !factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                            if (!factVariable1.AspectIncludeDimensions.Contains(dim2)) {
                                if (!factVariable1.AspectExcludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Contains(dim2)) {
                                    if (factVariable2.AspectIncludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Any() || !factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                        if (!factVariable2.AspectIncludeDimensions.Contains(dim2)) {
                                            if (!factVariable2.AspectExcludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Contains(dim2)) {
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

            return true;
        }
        /// <summary>
        /// Pairs explicit members by dimension QName; for dimensions uncovered for both variables,
        /// paired members must be equal and an unpaired member must be the taxonomy's default for
        /// its dimension. Example: with no dimension coverage on either variable, facts {A=a1,
        /// B=b1} and {A=a1} match only if b1 is the default member of B.
        /// </summary>
        private static bool CompareExplicitDimensionAspect(Fact item1, Fact item2, FactVariable factVariable1, FactVariable factVariable2, ITaxonomyXBRL taxonomyXBRL) {
            var dimensionMembers1 = item1.Context.DimensionExplicitMembers;
            var dimensionMembers2 = item2.Context.DimensionExplicitMembers;
            // Two facts with no explicit dimensions always match here.
            if (dimensionMembers1.Count == 0 && dimensionMembers2.Count == 0) {
                return true;
            }
            // Same swap as for typed members: the longer list drives the outer loop, and the
            // symmetric two-variable tests make the unswapped variables harmless.
            if (dimensionMembers1.Count < dimensionMembers2.Count) {
                dimensionMembers1 = item2.Context.DimensionExplicitMembers;
                dimensionMembers2 = item1.Context.DimensionExplicitMembers;
            }
            // Holds the shorter list's dimensions until the longer list accounts for them.
            var remainImplicitDimension = new HashSet<XmlQualifiedName>();
            var size = dimensionMembers1.Count;
            foreach (var dimensionExplicit in dimensionMembers2) {
                remainImplicitDimension.Add(dimensionExplicit.Dimension);
            }
            foreach (var dimensionExplicit1 in dimensionMembers1) {
                var dimensionUsed = dimensionExplicit1.Dimension;
                var matched = false;
                // Scans the whole shorter list for the same dimension QName, so every occurrence
                // is compared.
                foreach (var dimensionExplicit2 in dimensionMembers2) {
                    var dim2 = dimensionExplicit2.Dimension;
                    if (dimensionUsed.Equals(dim2)) {
                        matched = true;
                        // Same two-variable uncovered test as for typed dimensions; only then must
                        // the two explicit members be equal.
                        if (factVariable1.AspectIncludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Any() || !factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                            if (!factVariable1.AspectIncludeDimensions.Contains(dim2)) {
                                if (!factVariable1.AspectExcludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Contains(dim2)) {
                                    if (factVariable2.AspectIncludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Any() || !factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                        if (!factVariable2.AspectIncludeDimensions.Contains(dim2)) {
                                            if (!factVariable2.AspectExcludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Contains(dim2)) {
                                                if (!dimensionExplicit1.Equals(dimensionExplicit2)) {
                                                    return false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        size--;
                        // Removed whether or not the dimension was uncovered, because it has been
                        // accounted for.
                        remainImplicitDimension.Remove(dim2);
                    }
                }

                // A dimension on the longer fact with no counterpart is treated as the other fact
                // implicitly using the default member.
                if (!matched) {
                    if (factVariable1.AspectIncludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Any() || !factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                        if (!factVariable1.AspectIncludeDimensions.Contains(dimensionUsed)) {
                            if (!factVariable1.AspectExcludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Contains(dimensionUsed)) {
                                if (factVariable2.AspectIncludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Any() || !factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                    if (!factVariable2.AspectIncludeDimensions.Contains(dimensionUsed)) {
                                        if (!factVariable2.AspectExcludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Contains(dimensionUsed)) {
                                            // A missing default (null) or a member other than the
                                            // default rejects the pair; covered dimensions skip
                                            // this lookup.
                                            var defaultMember = taxonomyXBRL.Dimensions.DefaultMembers.GetDefaultMember(dimensionUsed);
                                            if (defaultMember == null || !defaultMember.Equals(dimensionExplicit1.Member)) {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    size--;
                    remainImplicitDimension.Remove(dimensionUsed);
                }
            }
            if (remainImplicitDimension.Count > 0) {// Compare Q1 to Q2 with implicit dimension missed in V2
                foreach (var dim1 in dimensionMembers2) {
                    var dimension = dim1.Dimension;
                    // Iterates a copy because entries are removed from the set inside the loop,
                    // which would otherwise break enumeration of the HashSet.
                    foreach (var dim2 in remainImplicitDimension.ToList()) {
                        if (dim2.Equals(dimension)) {
                            if (factVariable1.AspectIncludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Any() || !factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                if (!factVariable1.AspectIncludeDimensions.Contains(dimension)) {
                                    if (!factVariable1.AspectExcludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Contains(dimension)) {
                                        if (factVariable2.AspectIncludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Any() || !factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                            if (!factVariable2.AspectIncludeDimensions.Contains(dimension)) {
                                                if (!factVariable2.AspectExcludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Contains(dimension)) {
                                                    // The member held by the shorter fact must be the
                                                    // default for its dimension for the missing
                                                    // counterpart to count as equal.
                                                    var defaultMember = taxonomyXBRL.Dimensions.DefaultMembers.GetDefaultMember(dimension);
                                                    if (defaultMember == null || !defaultMember.Equals(dim1.Member)) {
                                                        return false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            size--;
                            remainImplicitDimension.Remove(dim2);
                        }
                    }
                }
            }

            // Rejects the pair if any dimension still left is uncovered for both variables.
            if (remainImplicitDimension.Count > 0) {
                foreach (var dim2 in remainImplicitDimension) {
                    if (factVariable1.AspectIncludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Any() || !factVariable1.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                        if (!factVariable1.AspectIncludeDimensions.Contains(dim2)) {
                            if (!factVariable1.AspectExcludeDimensions.Any() || factVariable1.AspectExcludeDimensions.Contains(dim2)) {
                                if (factVariable2.AspectIncludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Any() || !factVariable2.AspectsCovered.Contains(AspectCoverAspectEnum.dimensions)) {
                                    if (!factVariable2.AspectIncludeDimensions.Contains(dim2)) {
                                        if (!factVariable2.AspectExcludeDimensions.Any() || factVariable2.AspectExcludeDimensions.Contains(dim2)) {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Base value object for one aspect of a fact, identified by its AspectCoverAspectEnum;
    /// subclasses add the aspect's value and chain Equals and GetHashCode to this class.
    /// </summary>
    public abstract class FactAspect : System.IComparable<FactAspect> {
        private readonly AspectCoverAspectEnum aspect;

        public override bool Equals(object o) {
            if (this == o) return true;
            // Requires the same runtime type, so different subclasses are never equal even for the
            // same aspect.
            if (o == null || GetType() != o.GetType()) return false;
            var element = (FactAspect)o;
            return aspect == element.aspect;
        }

        public override int GetHashCode() {
            return aspect.GetHashCode();
        }

        public FactAspect(AspectCoverAspectEnum aspect) {
            this.aspect = aspect;
        }

        public virtual int CompareTo(FactAspect other) {
            // other?.aspect passes a nullable value; for a null other the argument is null and
            // Enum.CompareTo returns a positive value, so null sorts before any aspect.
            return aspect.CompareTo(other?.aspect);
        }
    }

    /// <summary>
    /// Concept aspect of a fact, equal to another only when both hold the same concept QName.
    /// </summary>
    public class FactAspectConcept: FactAspect {
        private readonly XmlQualifiedName concept;

        public override bool Equals(object o) {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;
            if (!base.Equals(o)) return false;
            var element = (FactAspectConcept)o;
            return Equals(concept, element.concept);
        }

        public override int GetHashCode() {
            var result = base.GetHashCode();
            // Combines hashes as 31 * base + concept; for example base 5 and concept hash 2 give
            // 157, and a null concept contributes 0.
            result = 31 * result + (concept != null ? concept.GetHashCode() : 0);
            return result;
        }

        public FactAspectConcept(Fact fact) : base(AspectCoverAspectEnum.concept) {
            concept = fact.Qname;
        }
    }

    /// <summary>
    /// Base for dimension aspects, carrying the dimension QName under the dimensions aspect.
    /// </summary>
    public abstract class FactAspectDimension : FactAspect {
        private readonly XmlQualifiedName dimension;

        public override bool Equals(object o) {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;
            if (!base.Equals(o)) return false;
            var element = (FactAspectDimension)o;
            return Equals(dimension, element.dimension);
        }

        public override int GetHashCode() {
            var result = base.GetHashCode();
            result = 31 * result + (dimension != null ? dimension.GetHashCode() : 0);
            return result;
        }

        public FactAspectDimension(XmlQualifiedName dimension) : base(AspectCoverAspectEnum.dimensions) {
            this.dimension = dimension;
        }

        /// <summary>
        /// Two dimension aspects order by the string form of their dimension QName; against any
        /// other aspect the enum order decides. The member is not part of this ordering, so two
        /// explicit aspects on the same dimension compare as 0.
        /// </summary>
        public override int CompareTo(FactAspect o) {
            if (o is FactAspectDimension element) {
                return dimension.ToString().CompareTo(element.dimension.ToString());
            }
            return base.CompareTo(o);
        }
    }

    /// <summary>
    /// Explicit dimension aspect, equal only when both dimension and member QNames are equal.
    /// </summary>
    public class FactAspectExplicitDimension: FactAspectDimension {
        private readonly XmlQualifiedName member;

        public override bool Equals(object o) {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;
            if (!base.Equals(o)) return false;
            var element = (FactAspectExplicitDimension)o;
            return Equals(member, element.member);
        }

        public override int GetHashCode() {
            var result = base.GetHashCode();
            result = 31 * result + (member != null ? member.GetHashCode() : 0);
            return result;
        }

        public FactAspectExplicitDimension(XmlQualifiedName dimension, XmlQualifiedName member) : base(dimension) {
            this.member = member;
        }
    }

    /// <summary>
    /// Period aspect holding the fact's context period, compared with Period.Equals through
    /// object.Equals.
    /// </summary>
    public class FactAspectPeriod : FactAspect {
        private readonly Period period;

        public FactAspectPeriod(Fact fact) : base (AspectCoverAspectEnum.period) {
            period = fact.Context.Period;
        }

        public override bool Equals(object o) {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;
            if (!base.Equals(o)) return false;
            var element = (FactAspectPeriod)o;
            return Equals(period, element.period);
        }

        public override int GetHashCode() {
            var result = base.GetHashCode();
            result = 31 * result + (period != null ? period.GetHashCode() : 0);
            return result;
        }
    }
    /// <summary>
    /// Ordered collection of a fact's aspects, used as an equality and hash key for a whole aspect
    /// set.
    /// </summary>
    public class FactAspects {
        protected FactAspects(System.Collections.Generic.ISet<FactAspect> aspects) {
            // Sorting by FactAspect's CompareTo puts equal sets in the same order, which the
            // positional Equals and order-dependent GetHashCode rely on.
            this.aspects = aspects.OrderBy(p => p).ToList();
        }
        /// <summary>
        /// An empty set returns FactEmptyAspects.Instance instead of a new object.
        /// </summary>
        public static FactAspects createFactAspects(System.Collections.Generic.ISet<FactAspect> aspects) {
            if (aspects.Count == 0) {
                return FactEmptyAspects.Instance;
            } else {
                return new FactAspects(aspects);
            }
        }

        private readonly System.Collections.Generic.List<FactAspect> aspects;

        public override bool Equals(object o) {
            if (this == o) return true;
            // Requires the same runtime type, so a FactAspects never equals an instance of another
            // class.
            if (o == null || GetType() != o.GetType()) return false;
            var factAspects = (FactAspects)o;
            if (aspects.Count != factAspects.aspects.Count) {
                return false;
            }
            for (var index = 0; index < aspects.Count; index++) {
                // Comparing hash codes first rejects most mismatches cheaply before the full
                // Equals call.
                if (aspects[index].GetHashCode() != factAspects.aspects[index].GetHashCode()) {
                    return false;
                }
                if (!aspects[index].Equals(factAspects.aspects[index])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The list is assigned once in the constructor and not changed afterwards, so the hash can
        /// be computed once and cached.
        /// </summary>
        private int? hashCode = null;
        public override int GetHashCode() {
            if (hashCode != null) {
                return (int)hashCode;
            }
            // Folds element hashes in list order; for hashes [h1, h2] the result is 31 * h1 + h2,
            // and an empty list gives 0.
            var result = 0;
            foreach (var factAspect in aspects) {
                result = 31 * result + factAspect.GetHashCode();
            }
            hashCode = result;
            return result;
        }
    }

}
