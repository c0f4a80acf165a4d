/*
 * Keeps facts that sit under the same parent element as any fact bound to the named variable,
 * inverted by Complement. For each candidate, EvaluateFilter scans the variable's facts and stops
 * at the first match.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class MatchLocationFilter : MatchFilter, IAspectCoverFilter
    {
        private List<string> aspectCovered;

        public MatchLocationFilter(Resource resource, DTS dts)
            : base(resource, dts)
        { }

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "location" };
                return aspectCovered;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            this.namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> outputItems = new List<FactItem>();
            foreach (FactItem finding in itemsToFilter)
            {

                // Indexing throws when the variable has no bound items. An empty list keeps
                // nothing, or everything under Complement.
                List<FactItem> variableValue = variableSet.variableItems[this.Variable];
                bool matched = false;
                for (int i = 0; i < variableValue.Count; i++)
                {
                    // XElement does not override Equals, so this tests reference identity: both
                    // facts must hang off the very same element node, not just an equal copy.
                    if (finding.FactElement.Parent.Equals(variableValue[i].FactElement.Parent))
                    {
                        matched = true;
                        break;
                    }
                }
                if (matched != Complement)
                    outputItems.Add(finding);
            }
            return outputItems;
        }
    }
}
