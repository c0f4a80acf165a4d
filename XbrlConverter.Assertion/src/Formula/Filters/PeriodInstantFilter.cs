namespace XbrlConverter.Assertion.Formula.Filters;


using System.Collections.Generic;
using Instance;
using Linkbase;
using Taxonomy;

/// <summary>
/// Keeps each fact whose context instant equals the date-time built from the date and time
/// expressions, or, with Complement, each fact that differs. Dependent filters pass every fact
/// through EvaluateFilter and test each one in CheckMatch. Non-dependent filters compute one DateT
/// for the whole list.
/// </summary>
public class PeriodInstantFilter(VariableSet variableSet, Resource resource, DTS dts)
        : PeriodFilter(variableSet, resource, dts)
{
    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        if (this.DependOnFactVariableValue)
        {
            return itemsToFilter;
        }

        // Fills Date, Time and DateT, and the loop below compares each fact's InstantDate with
        // DateT.
        this.GetDateAndTime(variableSet);

        var matchingFacts = new List<FactItem>();

        foreach (var itemToFilter in itemsToFilter)
        {
            if (this.Complement ? !itemToFilter.ContextRef.InstantDate.Equals(this.DateT)
                    : itemToFilter.ContextRef.InstantDate.Equals(this.DateT))
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
    internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter,
        FactItem[] dependentVariableValues)
    {
        // A non-dependent filter was already applied by EvaluateFilter, so every fact passes here.
        if (!this.DependOnFactVariableValue)
        {
            return true;
        }

        // Computed per fact from the dependent variable values rather than read from DateT.
        var dt = this.GetDateAndTime(variableSet, itemToFilter, dependentVariableValues);

        if (!this.Complement)
        {
            return itemToFilter.ContextRef.InstantDate.Equals(dt);
        }

        return !itemToFilter.ContextRef.InstantDate.Equals(dt);
    }
}
