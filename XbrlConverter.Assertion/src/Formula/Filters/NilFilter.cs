/*
 * Keeps the facts whose IsNilSpecified flag is set, or, with Complement, the facts where it is not
 * set, in input order. Neither the variable set nor dts is read.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using Instance;
using Linkbase;
using Taxonomy;


public class NilFilter(Resource resource, DTS dts) : Filter(resource, dts)
{
    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
        var matchingFacts = new List<FactItem>();

        foreach (var itemToFilter in itemsToFilter)
        {
            if (this.Complement ? !itemToFilter.IsNilSpecified
                    : itemToFilter.IsNilSpecified)
            {
                matchingFacts.Add(itemToFilter);
            }
        }
        return matchingFacts;
    }
}
