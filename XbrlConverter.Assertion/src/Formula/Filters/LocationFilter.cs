/*
 * Keeps facts whose parent element equals the XML fragment produced by the location expression.
 * For each candidate it resolves the fact variable named by Variable and narrows all instance
 * facts to those that variable accepts. It then evaluates Location with the first of those facts
 * as context and parses the result text as XML. That element is compared structurally with the
 * candidate's parent, and the outcome is inverted by Complement.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class LocationFilter : Filter, IAspectCoverFilter
    {
        private string variable;
        private string location;
        private List<string> aspectCovered;

        public string Variable
        {
            get
            {
                return variable;
            }
            set
            {
                variable = value;
            }
        }

        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        public LocationFilter(Resource resource, DTS dts)
            : base(resource, dts)
        {
            string variableExpr = (string)resource.ResourceXElement.Attribute("variable") ?? string.Empty;
            // Both attributes get the same normalizing: they are trimmed, and each internal
            // whitespace run is collapsed to one space.
            variableExpr = variableExpr.TrimEnd().TrimStart();
            variableExpr = Regex.Replace(variableExpr, @"\s+", " ");
            variable = variableExpr;

            string locationExpr = (string)resource.ResourceXElement.Attribute("location") ?? string.Empty;
            locationExpr = locationExpr.TrimEnd().TrimStart();
            locationExpr = Regex.Replace(locationExpr, @"\s+", " ");
            location = locationExpr;
        }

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
            List<FactItem> outputItems = new List<FactItem>();
            foreach (FactItem fact in itemsToFilter)
            {

                FactVariable factVariable = variableSet.GetFactVariable(this.Variable, variableSet);
                List<FactItem> facts = GetItems(InstanceDocument.Instance.Facts);
                List<FactItem> filteredFacts = variableSet.FilteringFacts(variableSet, factVariable, facts);

                // When the variable selects no facts, the candidate is dropped whatever Complement
                // says, because there is no context to evaluate Location against.
                if (filteredFacts.Count > 0)
                {
                    string location = EvaluateExpression<string>(Location, variableSet, filteredFacts[0].FactElement);
                    // XElement.Parse throws if the expression's result text is not a single
                    // well-formed element.
                    XElement node = XElement.Parse(location);
                    // DeepEquals compares names, attributes and content, so a structurally equal
                    // copy of the parent matches even though it is a different node.
                    if (Complement ? !XNode.DeepEquals(fact.FactElement.Parent, node) : XNode.DeepEquals(fact.FactElement.Parent, node))
                        outputItems.Add(fact);
                }
            }

            return outputItems;
        }
    }
}
