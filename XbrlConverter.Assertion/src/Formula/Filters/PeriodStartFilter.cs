/*
 * Keeps each fact whose context period start equals the date-time built from the date and time
 * expressions, or, with Complement, each fact that differs. Dependent filters let EvaluateFilter
 * return the list unchanged and decide per fact in CheckMatch. Non-dependent filters compute the
 * target once per call.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System;
using System.Collections.Generic;
using Instance;
using Linkbase;
using Taxonomy;

/// <summary>
/// The constructor takes the resource first and passes the variable set first to PeriodFilter.
/// </summary>
public class PeriodStartFilter(Resource resource, VariableSet variableSet, DTS dts)
: PeriodFilter(variableSet, resource, dts)
{
    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        if (this.DependOnFactVariableValue)
        {
            return itemsToFilter;
        }

        this.GetDateAndTime(variableSet);

        var matchingFacts = new List<FactItem>();

        // DateT is parsed again from Date and Time, which gives the same value GetDateAndTime has
        // just stored.
        this.DateT = DateTime.Parse(this.Date + " " + this.Time);

        foreach (var itemToFilter in itemsToFilter)
        {
            if (this.Complement ? !itemToFilter.ContextRef.PeriodStartDate.Equals(this.DateT)
                    : itemToFilter.ContextRef.PeriodStartDate.Equals(this.DateT))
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

        // The target is evaluated for each fact from the dependent variable values instead of
        // using DateT.
        var dt = this.GetDateAndTime(variableSet, itemToFilter, dependentVariableValues);

        if (!this.Complement)
        {
            return itemToFilter.ContextRef.PeriodStartDate.Equals(dt);
        }

        return !itemToFilter.ContextRef.PeriodStartDate.Equals(dt);
    }
}
