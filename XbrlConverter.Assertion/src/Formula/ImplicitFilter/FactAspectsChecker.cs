/*
 * Decides which aspects two variables of a variable set leave uncovered, and compares facts on
 * exactly those aspects. The constructor fixes the concept, period, unit and dimension switches
 * from the two fact variables' covered aspects. GetFactAspects builds a FactAspects for a
 * non-fallback fact from the aspects switched on and caches it per fact, and MatchUncoveredAspect
 * compares the results for two facts, treating any fallback fact as a match. Because of the cache,
 * one checker can be reused across many fact pairs for the same variable pair.
 */
using System.Data;
using XbrlConverter.Assertion.Instance;

namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

/// <summary>
/// Checker for fact aspects.
/// </summary>
public class FactAspectsChecker
{
    /// <summary>
    /// Each switch turns on one aspect in GetFactAspects. They all start false, so when either
    /// variable is not a FactVariable, no aspect is compared.
    /// </summary>
    private bool checkConcept;
    private bool checkPeriod;
    private bool checkUnit;
    private bool checkDimension;
    private bool coverAllDimensions;

    /// <summary>
    /// Dimension filters copied from the two variables. They stay empty when dimensions are not
    /// checked, or when one variable covers all dimensions.
    /// </summary>
    private ISet<string> var1IncludeDimensions = new HashSet<string>();
    private ISet<string> var2IncludeDimensions = new HashSet<string>();
    private ISet<string> var1ExcludeDimensions = new HashSet<string>();
    private ISet<string> var2ExcludeDimensions = new HashSet<string>();
    private bool var1DimensionsCoveredInFilters;
    private bool var2DimensionsCoveredInFilters;

    /// <summary>
    /// Per-fact cache filled by GetFactAspects; lookups depend on Fact's own equality and hashing.
    /// </summary>
    private IDictionary<Fact, FactAspects> savedAspects = new Dictionary<Fact, FactAspects>();

    /// <summary>
    /// Constructor of FactAspectChecker.
    /// </summary>
    /// <param name="variable1"></param>
    /// <param name="variable2"></param>
    /// <param name="variableSet"></param>
    public FactAspectsChecker(Variable variable1, Variable variable2, VariableSet variableSet)
    {
        if (variable1 is FactVariable factVariable1 && variable2 is FactVariable factVariable2)
        {
            var coveredAspect1 = IsAspectCovered(factVariable1, "all");
            var coveredAspect2 = IsAspectCovered(factVariable2, "all");
            if (!coveredAspect1 && !coveredAspect2)
            {
                // Concept
                coveredAspect1 = IsAspectCovered(factVariable1, "concept");
                coveredAspect2 = IsAspectCovered(factVariable2, "concept");
                // An aspect is compared only when neither variable covers it. For example, if
                // variable1 covers period and variable2 covers nothing, checkPeriod is false while
                // checkConcept and checkUnit stay true.
                checkConcept = !coveredAspect1 && !coveredAspect2;
                // Period
                coveredAspect1 = IsAspectCovered(factVariable1, "period");
                coveredAspect2 = IsAspectCovered(factVariable2, "period");
                checkPeriod = !coveredAspect1 && !coveredAspect2;
                // Unit
                coveredAspect1 = IsAspectCovered(factVariable1, "unit");
                coveredAspect2 = IsAspectCovered(factVariable2, "unit");
                checkUnit = !coveredAspect1 && !coveredAspect2;
            }
            else
            {
                // Since all aspects will be verified as they are covered, no check is required.
                checkConcept = false;
                checkPeriod = false;
                checkUnit = false;
            }

            // Dimension
            checkDimension = variableSet.IsAspectModelDimensional;
            if (checkDimension)
            {
                // && binds tighter than ||, so this reads as (variable1 has no include or exclude
                // dimensions and covers dimensions) or (the same holds for variable2).
                if (factVariable1.AspectIncludeDimension.Count == 0 &&
                    factVariable1.AspectExcludeDimension.Count == 0 &&
                    factVariable1.AspectsCoveredInFilter.Contains("dimensions") ||
                    factVariable2.AspectIncludeDimension.Count == 0 &&
                    factVariable2.AspectExcludeDimension.Count == 0 &&
                    factVariable2.AspectsCoveredInFilter.Contains("dimensions"))
                {
                    // One of the fact variables covers all dimensions
                    // without including or excluding any dimension
                    coverAllDimensions = true;
                    // Returning early leaves the four dimension sets empty, and GetFactAspects
                    // then skips dimensions because coverAllDimensions is set.
                    return;
                }
                
                var1IncludeDimensions =
                    new HashSet<string>(factVariable1.AspectIncludeDimension);
                var2IncludeDimensions =
                    new HashSet<string>(factVariable2.AspectIncludeDimension);
                var1ExcludeDimensions =
                    new HashSet<string>(factVariable1.AspectExcludeDimension);
                var2ExcludeDimensions =
                    new HashSet<string>(factVariable2.AspectExcludeDimension);
                var1DimensionsCoveredInFilters =
                    factVariable1.AspectsCoveredInFilter.Contains("dimensions");
                var2DimensionsCoveredInFilters =
                    factVariable2.AspectsCoveredInFilter.Contains("dimensions");
            }
        }
    }

    private static bool IsAspectCovered(FactVariable factVariable, string aspect)
    {
        return factVariable.AspectsCoveredInFilter.Contains(aspect);
    }

    /// <summary>
    /// Get aspects that is not covered in variables.
    /// </summary>
    /// <param name="fact"></param>
    /// <returns></returns>
    public FactAspects GetFactAspects(FactItem fact)
    {
        if (!fact.IsFallback)
        {
            // A cache hit returns the same FactAspects object built earlier, so repeated
            // comparisons of one fact cost a single lookup.
            savedAspects.TryGetValue(fact, out var aspects);
            if (aspects != null)
            {
                return aspects;
            }
            var factAspects = new HashSet<FactAspect>();
            if (checkConcept)
            {
                factAspects.Add(new FactAspectConcept(fact));
            }

            if (checkPeriod)
            {
                factAspects.Add(new FactAspectPeriod(fact));
            }

            if (checkUnit)
            {
                factAspects.Add(new FactAspectUnit(fact));
            }

            if (checkDimension && !coverAllDimensions)
            {
                // A dimension in the fact's context is kept only if neither variable includes it
                // and, for each variable, that variable either excludes nothing or excludes this
                // dimension. For example, if variable1 excludes dimA and variable2 has no filters,
                // a context with dimA and dimB keeps only dimA.
                foreach (var explicitDimension in fact.ContextRef.ExplicitMembers.Where(p =>
                             {
                                 return !var1IncludeDimensions.Contains((string)p.Attribute("dimension"))
                                    && (!var1ExcludeDimensions.Any() || var1ExcludeDimensions.Contains((string)p.Attribute("dimension")))
                                    && !var2IncludeDimensions.Contains((string)p.Attribute("dimension"))
                                    && (!var2ExcludeDimensions.Any() || var2ExcludeDimensions.Contains((string)p.Attribute("dimension")));
                             })
                             .Select(p => new FactAspectExplicitDimension((string)p.Attribute("dimension"), p.Value)))
                {
                    factAspects.Add(explicitDimension);
                }
                // Typed members pass the same filter, keyed by their dimension attribute and
                // compared by their text value.
                foreach (var typedDimension in fact.ContextRef.TypedMembers.Where(p =>
                             {
                                 return !var1IncludeDimensions.Contains((string)p.Attribute("dimension"))
                                    && (!var1ExcludeDimensions.Any() || var1ExcludeDimensions.Contains((string)p.Attribute("dimension")))
                                    && !var2IncludeDimensions.Contains((string)p.Attribute("dimension"))
                                    && (!var2ExcludeDimensions.Any() || var2ExcludeDimensions.Contains((string)p.Attribute("dimension")));
                             })
                             .Select(p => new FactAspectTypedDimension((string)p.Attribute("dimension"), p.Value)))
                {
                    factAspects.Add(typedDimension);
                }
            }
            aspects = FactAspects.createFactAspects(factAspects);
            // Add is reached only after a cache miss, so no key is added twice.
            savedAspects.Add(fact, aspects);

            return aspects;
        }
        else
        {
            // Fallback facts get the shared FactFallbackAspects instance and are never cached.
            return FactFallbackAspects.getInstance();
        }
    }

    /// <summary>
    /// Checks the uncovered aspect.
    /// </summary>
    /// <param name="item1"></param>
    /// <param name="item2"></param>
    /// <returns></returns>
    public bool MatchUncoveredAspect(FactItem item1, FactItem item2)
    {
        // A fallback on either side matches anything, so GetFactAspects is not called in that
        // case.
        if (item1.IsFallback || item2.IsFallback)
        {
            return true;
        }

        var aspects1 = GetFactAspects(item1);
        var aspects2 = GetFactAspects(item2);

        // Unequal hash codes settle a mismatch cheaply before the full Equals comparison runs.
        if (aspects1.GetHashCode() != aspects2.GetHashCode())
        {
            return false;
        }
        return aspects1.Equals(aspects2);
    }
}
