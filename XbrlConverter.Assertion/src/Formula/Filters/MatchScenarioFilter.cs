/*
 * Keeps facts whose whole scenario, dimensional members included, equals the scenario of any fact
 * bound to the named variable, inverted by Complement. The comparison is structural through
 * XNode.DeepEquals and stops at the first match.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class MatchScenarioFilter : MatchFilter, IAspectCoverFilter
    {
        private List<string> aspectCovered;

        public MatchScenarioFilter(Resource resource, DTS dts)
            : base(resource, dts)
        { }
        /// <summary>
        /// Names "complete-scenario" while Cover is true. Otherwise the field stays as last set,
        /// which is null before any covered read.
        /// </summary>
        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "complete-scenario" };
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

                // Throws when the variable is absent from variableItems; an empty list keeps
                // nothing, or everything when the filter is a complement.
                List<FactItem> variableValue = variableSet.variableItems[this.Variable];
                bool matched = false;
                for (int i = 0; i < variableValue.Count; i++)
                {
                    // If ScenarioElement is null for both contexts, DeepEquals returns true; if it
                    // is null for only one, it returns false.
                    if (XNode.DeepEquals(finding.ContextRef.ScenarioElement, variableValue[i].ContextRef.ScenarioElement))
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
