/*
 * Keeps each fact whose unit equals, by FactItem.UnitEquals, the unit of at least one fact bound
 * to the variable named by Variable, or, with Complement, each fact matching none. It records dts
 * and its formula namespaces before the loop. AspectCovered reports the unit aspect while Cover is
 * set.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using Instance;
using Linkbase;
using Taxonomy;

public class MatchUnitFilter(Resource resource, DTS dts) : MatchFilter(resource, dts), IAspectCoverFilter
{
    private List<string> aspectCovered;

    /// <summary>
    /// While Cover is true the list is recreated on each read. Otherwise the field is returned
    /// unchanged, and it stays null until a read with Cover set fills it.
    /// </summary>
    public override List<string> AspectCovered
    {
        get
        {
            if (Cover)
            {
                this.aspectCovered =
                [
                    // unit
                    "unit",
                ];
            }

            return this.aspectCovered;
        }
    }
    public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
    {
      this.dts = dts;
        this.namespaces = dts.DtsFormula.Namespaces;
        
        var matchingFacts = new List<FactItem>();

        foreach (var itemToFilter in itemsToFilter)
        {

            // A variable missing from variableItems throws; an empty list yields no matches, so
            // with Complement every item is kept.
            var comparedItems = variableSet.variableItems[this.Variable];

            // The scan stops at the first bound fact whose unit is equal.
            bool matched = false;
            for (int i = 0; i < comparedItems.Count; i++)
            {
                if (itemToFilter.UnitEquals(comparedItems[i]))
                {
                    matched = true;
                    break;
                }
            }
            // For example, a matched fact with Complement true is dropped, and an unmatched one
            // with Complement true is kept.
            if (matched != this.Complement)
            {
                matchingFacts.Add(itemToFilter);
            }
        }

        return matchingFacts;
    }
}
