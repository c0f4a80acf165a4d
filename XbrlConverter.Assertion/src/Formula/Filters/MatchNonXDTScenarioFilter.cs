/*
 * Matches facts whose scenario, with dimensional members removed, equals the scenario of any fact
 * bound to the named variable, inverted by Complement. Each context element is deep-copied before
 * its xbrldi explicit and typed members are stripped, so the loaded instance is not altered. The
 * first xbrli:scenario of each copy is then compared structurally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class MatchNonXDTScenarioFilter : MatchFilter, IAspectCoverFilter
    {
        private static readonly XNamespace dimensionInstanceNamespace = "http://xbrl.org/2006/xbrldi";
        private static readonly XNamespace instanceNamespace = "http://www.xbrl.org/2003/instance";

        private List<string> aspectCovered;

        public MatchNonXDTScenarioFilter(Resource resource, DTS dts)
            : base(resource, dts)
        { }

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "non-XDT-scenario" };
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

                List<FactItem> variableValue = variableSet.variableItems[this.Variable];
                XElement cloneFindingScenario = new XElement(finding.ContextRef.ContextElement);
                cloneFindingScenario.Descendants(dimensionInstanceNamespace + "explicitMember").Remove();
                cloneFindingScenario.Descendants(dimensionInstanceNamespace + "typedMember").Remove();
                // FirstOrDefault gives null when the context has no scenario. DeepEquals treats
                // two nulls as equal, so contexts without a scenario match each other.
                XElement findingScenario = cloneFindingScenario.Descendants(instanceNamespace + "scenario").FirstOrDefault();
                bool matched = false;
                for (int i = 0; i < variableValue.Count; i++)
                {
                    XElement cloneValueScenario = new XElement(variableValue[i].ContextRef.ContextElement);
                    cloneValueScenario.Descendants(dimensionInstanceNamespace + "explicitMember").Remove();
                    cloneValueScenario.Descendants(dimensionInstanceNamespace + "typedMember").Remove();
                    XElement valueScenario = cloneValueScenario.Descendants(instanceNamespace + "scenario").FirstOrDefault();
                    // A scenario that held only dimensional members becomes an empty element here,
                    // and that does not equal a missing scenario.
                    if (XNode.DeepEquals(findingScenario, valueScenario))
                    {
                        matched = true;
                        break;
                    }
                }
                // With no bound facts, matched stays false, so nothing is kept unless the filter
                // is complemented.
                if (Complement ? !matched : matched)
                    outputItems.Add(finding);
            }
            return outputItems;
        }
    }
}
