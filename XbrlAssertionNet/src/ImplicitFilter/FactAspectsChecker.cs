/*
 * Decides whether two facts agree on the aspects that neither of two fact variables covers, so
 * that facts can be paired implicitly. The constructor inspects both variables once and records
 * which aspects to compare: concept, period and unit, plus, under the dimensional aspect model,
 * the dimensions left uncovered. GetFactAspects then builds, for each fact, an immutable set of
 * aspect objects for just those aspects. MatchUncoveredAspects compares two such sets, first by
 * hash and then by equality. If either input is not a Fact, matching succeeds without comparing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml;
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.ImplicitFilter;

    public class FactAspectsChecker
    {
        private bool checkConcept;

        private bool checkPeriod;

        private bool checkUnit;

        private bool checkDimension;

        private bool coverAllDimensions;

        private readonly VariableSet variableSet;

        /// <summary>
        /// Dimensions named by the variables' include and exclude lists; these stay empty unless
        /// the dimensional model applies and coverAllDimensions stays false.
        /// </summary>
        private ISet<XmlQualifiedName> var1IncludeDimensions = new HashSet<XmlQualifiedName>();
        private ISet<XmlQualifiedName> var2IncludeDimensions = new HashSet<XmlQualifiedName>();
        private ISet<XmlQualifiedName> var1ExcludeDimensions = new HashSet<XmlQualifiedName>();
        private ISet<XmlQualifiedName> var2ExcludeDimensions = new HashSet<XmlQualifiedName>();

        public FactAspectsChecker(Variable variable1, Variable variable2, VariableSet variableSet)
        {
            this.variableSet = variableSet;
            // If either variable is not a FactVariable, every flag stays false and GetFactAspects
            // adds no aspect for any fact.
            if (variable1 is FactVariable factVariable1 && variable2 is FactVariable factVariable2)
            {
                bool var1AspectIncludeAll = isAspectCovered(factVariable1, AspectCoverAspectEnum.all);
                bool var2AspectIncludeAll = isAspectCovered(factVariable2, AspectCoverAspectEnum.all);
                // If either variable covers all aspects, none of concept, period and unit is
                // compared. Otherwise each is compared only when neither variable covers it; for
                // example, var1 covering period alone leaves concept and unit checked but not
                // period.
                if (!var1AspectIncludeAll && !var2AspectIncludeAll)
                {
                    var1AspectIncludeAll = isAspectCovered(factVariable1, AspectCoverAspectEnum.concept);
                    var2AspectIncludeAll = isAspectCovered(factVariable2, AspectCoverAspectEnum.concept);
                    checkConcept = !var1AspectIncludeAll && !var2AspectIncludeAll;
                    var1AspectIncludeAll = isAspectCovered(factVariable1, AspectCoverAspectEnum.period);
                    var2AspectIncludeAll = isAspectCovered(factVariable2, AspectCoverAspectEnum.period);
                    checkPeriod = !var1AspectIncludeAll && !var2AspectIncludeAll;
                    var1AspectIncludeAll = isAspectCovered(factVariable1, AspectCoverAspectEnum.unit);
                    var2AspectIncludeAll = isAspectCovered(factVariable2, AspectCoverAspectEnum.unit);
                    checkUnit = !var1AspectIncludeAll && !var2AspectIncludeAll;
                }
                else
                {
                    checkConcept = false;
                    checkPeriod = false;
                    checkUnit = false;
                }

                // Dimensions are considered only when the variable set's aspect model is exactly
                // the string "dimensional".
                checkDimension = "dimensional".Equals(variableSet.getAspectModel());
                if (checkDimension)
                {
                    // A variable that covers dimensions without listing any included or excluded
                    // dimension covers them all; this turns off dimension comparison and skips
                    // filling the sets.
                    if ((!factVariable1.AspectIncludeDimensions.Any() && !factVariable1.AspectExcludeDimensions.Any()
                                                                      && factVariable1.AspectsCovered
                                                                          .Contains(AspectCoverAspectEnum.dimensions))
                        || (!factVariable2.AspectIncludeDimensions.Any() && !factVariable2.AspectExcludeDimensions.Any()
                                                                         && factVariable2.AspectsCovered
                                                                             .Contains(AspectCoverAspectEnum
                                                                                 .dimensions)))
                    {
                        coverAllDimensions = true;
                        return;
                    }

                    var1IncludeDimensions = new HashSet<XmlQualifiedName>(factVariable1.AspectIncludeDimensions);
                    var2IncludeDimensions = new HashSet<XmlQualifiedName>(factVariable2.AspectIncludeDimensions);
                    var1ExcludeDimensions = new HashSet<XmlQualifiedName>(factVariable1.AspectExcludeDimensions);
                    var2ExcludeDimensions = new HashSet<XmlQualifiedName>(factVariable2.AspectExcludeDimensions);
                }
            }
        }

        private static bool isAspectCovered(FactVariable factVariable, AspectCoverAspectEnum aspect)
        {
            return factVariable.AspectsCovered.Contains(aspect);
        }

        public FactAspects GetFactAspects(IFactItem factItem)
        {
            if (factItem is not Fact fact) return FactFallbackAspects.Instance;

            FactAspects factAspects = null;
            if (factAspects == null)
            {
                // The capacity allows for the three fixed aspects plus one entry per dimension
                // member.
                var aspects = new List<FactAspect>(fact.Context.DimensionMembers.Count + 3);
                if (checkConcept) aspects.Add(new FactAspectConcept(fact));

                if (checkPeriod) aspects.Add(new FactAspectPeriod(fact));

                if (checkUnit) aspects.Add(new FactAspectUnit(fact));

                if (checkDimension && !coverAllDimensions)
                {
                    // A dimension is kept when neither include set names it and each non-empty
                    // exclude set names it. Example: var1 includes X and excludes {Y}, and var2
                    // has empty lists. X is dropped, Y is kept, and Z is dropped because var1's
                    // exclude set is non-empty and lacks it.
                    aspects.AddRange(fact.Context.DimensionExplicitMembers.Where(p =>
                            !var1IncludeDimensions.Contains(p.Dimension) &&
                             (!var1ExcludeDimensions.Any() || var1ExcludeDimensions.Contains(p.Dimension)) &&
                             !var2IncludeDimensions.Contains(p.Dimension) &&
                            (!var2ExcludeDimensions.Any() || var2ExcludeDimensions.Contains(p.Dimension)))
                        .Select(p => new FactAspectExplicitDimension(p.Dimension, p.Member)));
                    // Typed members pass the same test and carry their value into the aspect.
                    aspects.AddRange(fact.Context.DimensionTypedMembers.Where(p =>
                            !var1IncludeDimensions.Contains(p.Dimension) &&
                            (!var1ExcludeDimensions.Any() || var1ExcludeDimensions.Contains(p.Dimension)) &&
                            !var2IncludeDimensions.Contains(p.Dimension) &&
                            (!var2ExcludeDimensions.Any() || var2ExcludeDimensions.Contains(p.Dimension)))
                        .Select(p => new FactAspectTypedDimension(p.Dimension, p.Value)));
                }

                // Placing the aspects in an immutable hash set makes the result independent of
                // list order and removes duplicate aspects according to their Equals.
                factAspects = FactAspects.createFactAspects(ImmutableHashSet.CreateRange(aspects));
            }

            return factAspects;
        }

        public bool MatchUncoveredAspects(IFactItem item1, IFactItem item2)
        {
            if (item1 is not Fact fact1) return true;
            if (item2 is not Fact fact2)
                return true;

            var vFactAspects1 = GetFactAspects(fact1);
            var vFactAspects2 = GetFactAspects(fact2);
            // Unequal hashes reject quickly; equal hashes still need the full Equals.
            if (vFactAspects1.GetHashCode() != vFactAspects2.GetHashCode()) return false;


            return vFactAspects1.Equals(vFactAspects2);
        }
    }
