using System.Collections.Generic;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Keeps facts whose entity identifier equals that of any fact bound to the named variable.
    /// </summary>
    public class MatchEntityIdentifierFilter : MatchFilter, IAspectCoverFilter
    {
        private List<string> aspectCovered;

        public MatchEntityIdentifierFilter(Resource resource, DTS dts)
            : base(resource, dts)
        { }

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "entity-identifier" };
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

                // Indexing throws KeyNotFoundException when the variable is not in variableItems.
                // An empty list keeps nothing, or everything when the filter is a complement.
                List<FactItem> variableValue = variableSet.variableItems[this.Variable];
                bool matched = false;
                for (int i = 0; i < variableValue.Count; i++)
                {
                    // A fact matches if any one variable fact has the same identifier;
                    // complement keeps only facts that match none.
                    if (finding.ContextRef.Identifier.Equals(variableValue[i].ContextRef.Identifier))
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
