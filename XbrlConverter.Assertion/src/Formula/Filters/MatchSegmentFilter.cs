/*
 * Keeps each fact whose context segment deep-equals the segment of at least one fact already bound
 * to the variable named by Variable, or, with Complement, each fact that matches none of them. The
 * bound facts come from variableSet.variableItems. The input order is kept. AspectCovered reports
 * the complete-segment aspect while Cover is set.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using System.Xml.Linq;
using Entity;
using Instance;
using Linkbase;
using Taxonomy;

public class MatchSegmentFilter(Resource resource, DTS dts) : MatchFilter(resource, dts), IAspectCoverFilter
{
    private List<string> aspectCovered;

    /// <summary>
    /// The list is rebuilt on each read while Cover is true. When Cover is false the field is
    /// returned as last set, which is null if no earlier read set it.
    /// </summary>
    public override List<string> AspectCovered
    {
        get
        {
            if (Cover)
            {
                this.aspectCovered =
                [
                    // segment
                    "complete-segment",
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

            // The same entry is fetched on every pass, so each item is compared against the same
            // list of bound facts.
            var comparedItems = variableSet.variableItems[this.Variable];

            bool matched = false;
            for (int i = 0; i < comparedItems.Count; i++)
            {
                // With Complement, the item is kept only when no compared fact matches; an
                // empty compared list keeps nothing, or everything when complemented.
                if (XNode.DeepEquals(itemToFilter.ContextRef.SegmentElement,
                            comparedItems[i].ContextRef.SegmentElement))
                {
                    matched = true;
                    break;
                }
            }
            // This works as an exclusive or: a matched item is kept when Complement is false, and
            // an unmatched item is kept when it is true.
            if (matched != this.Complement)
            {
                matchingFacts.Add(itemToFilter);
            }
        }

        return matchingFacts;
    }
}
