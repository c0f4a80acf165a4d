/*
 * Combines its sub-filters as a logical OR in one of two modes, chosen by
 * DependOnFactVariableValue. Without that dependence, EvaluateFilter unions the facts each
 * sub-filter keeps. With it, EvaluateFilter passes every fact through and CheckMatch decides per
 * fact, using the dependent variable values. Complement inverts the outcome in both modes.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using System.Linq;
using Instance;
using Linkbase;
using Taxonomy;

public class OrFilter(Resource resource, DTS dts) : BooleanFilter(resource, dts)
{
    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        // A dependent filter returns the list untouched here; the per-fact test happens in
        // CheckMatch instead.
        if (this.DependOnFactVariableValue)
        {
            return itemsToFilter;
        }

        // With no sub-filters every fact is kept, even when Complement is set.
        if (this.SubFilters.Count == 0)
        {
            return itemsToFilter;
        }

        var matchingFacts = new List<FactItem>();

        foreach (var subFilter in this.SubFilters)
        {
            // Except drops facts already collected, keeping the union free of duplicates in
            // first-found order.
            matchingFacts.AddRange(subFilter.EvaluateFilter(variableSet, itemsToFilter, dts)
                .Except(matchingFacts));

        }
        // Complement keeps the facts that no sub-filter keeps.
        if (this.Complement)
        {
            // For example, items A, B and C with a union of just B give A and C.
            return itemsToFilter.FindAll(item => !matchingFacts.Contains(item));
        }
        return matchingFacts;
    }
    /// <summary>
    /// Asks one sub-filter whether a single fact survives it, by running the sub-filter on a
    /// one-item list.
    /// </summary>
    private bool FactIsLeftAfterApplyFilter(FactItem value, Filter subFilter, VariableSet variableSet)
    {
        return subFilter.EvaluateFilter(variableSet, [value], this.dts).Count > 0;
    }

    internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter,
        FactItem[] dependentVariableValues)
    {
        // A non-dependent filter has already been applied by EvaluateFilter, so every fact passes
        // here.
        if (!this.DependOnFactVariableValue)
        {
            return true;
        }

        if (this.SubFilters.Count == 0)
        {
            return true;
        }

        bool isTrue = false;
        foreach (var subFilter in this.SubFilters)
        {
            // The || short-circuits, so after the first sub-filter that matches, the remaining
            // sub-filters are not called.
            isTrue = isTrue || subFilter.CheckMatch(variableSet, itemToFilter,
                dependentVariableValues);
        }

        if (!this.Complement)
        {
            return isTrue;
        }
        return !isTrue;
    }
}
