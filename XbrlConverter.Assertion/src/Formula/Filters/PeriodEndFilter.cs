/*
 * Keeps each fact whose context period end equals the date-time built from the resource's date and
 * time expressions, or, with Complement, each fact that differs. When those expressions refer to
 * other fact variables, EvaluateFilter returns the list unchanged and CheckMatch decides per fact.
 * Otherwise the value is computed once per EvaluateFilter call.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using Instance;
using Linkbase;
using Taxonomy;

/// <summary>
/// The resource comes first here, while PeriodFilter receives the variable set first.
/// </summary>
public class PeriodEndFilter(Resource resource, VariableSet variableSet, DTS dts)
: PeriodFilter(variableSet, resource, dts)
{
    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        if (this.DependOnFactVariableValue)
        {
            return itemsToFilter;
        }


        // This sets Date, Time and DateT on the instance, and the loop below compares against the
        // DateT just computed.
        this.GetDateAndTime(variableSet);

        var matchingFacts = new List<FactItem>();

        foreach (var itemToFilter in itemsToFilter)
        {
            if (this.Complement ? !itemToFilter.ContextRef.PeriodEndDate.Equals(this.DateT)
                    : itemToFilter.ContextRef.PeriodEndDate.Equals(this.DateT))
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
    internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter,
        FactItem[] dependentVariableValues)
    {
        if (!this.DependOnFactVariableValue)
        {
            return true;
        }

        // The date-time is worked out for each fact from the dependent variable values, so each
        // candidate can have its own target.
        var dt = this.GetDateAndTime(variableSet, itemToFilter, dependentVariableValues);

        if (!this.Complement)
        {
            return itemToFilter.ContextRef.PeriodEndDate.Equals(dt);
        }

        return !itemToFilter.ContextRef.PeriodEndDate.Equals(dt);
    }
}
