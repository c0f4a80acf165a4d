/*
 * Keeps facts whose entity identifier passes an XPath-style test read from the resource's test
 * attribute. The constructor normalizes that text once. EvaluateFilter then evaluates it for each
 * fact, with the context's identifier element as the context item. A fact is kept when the result
 * text is "true", and the outcome is inverted by Complement.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class IdentifierFilter : Filter
    {
        private string test;
        private List<string> aspectCovered;

        public string Test
        {
            get
            {
                return test;
            }
            set
            {
                test = value;
            }
        }

        /// <summary>
        /// While Cover is true, each read builds a fresh one-item list. Otherwise the field is
        /// returned as last set, which is null until a covered read.
        /// </summary>
        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "entity-identifier" };
                return aspectCovered;
            }
        }

        public IdentifierFilter(Resource resource, DTS dts)
            : base(resource, dts)
        {
            string testExpr = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
            // Trims both ends, then collapses every whitespace run, line breaks included, into one
            // space, so "  $x  eq  'a' " becomes "$x eq 'a'".
            testExpr = testExpr.TrimEnd().TrimStart();
            testExpr = Regex.Replace(testExpr, @"\s+", " ");

            test = testExpr;
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;

            List<FactItem> outputItems = new List<FactItem>();

            foreach (FactItem fact in itemsToFilter)
            {
                Context currentContext = fact.ContextRef;

                XmlNode entityNode = currentContext.EntityElement.Element(xbrli + "identifier").ToXmlNode();
                string identifier = EvaluateExpression<string>(Test, null, currentContext.EntityElement.Element(xbrli + "identifier"));

                // The result is compared as text and case matters, so a result of "True" or "1"
                // does not count as a pass.
                if (Complement ? !identifier.Equals("true") : identifier.Equals("true"))
                {
                    outputItems.Add(fact);
                }

            }

            return outputItems;
        }
    }
}
