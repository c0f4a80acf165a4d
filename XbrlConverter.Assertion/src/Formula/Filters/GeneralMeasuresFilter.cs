/*
 * Keeps numeric facts whose unit passes an XPath test read from the resource's test attribute,
 * with Complement inverting the test; facts with a non-numeric concept are left out either way.
 */
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using Saxon.Api;
using System;
using System.Collections.Generic;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class GeneralMeasuresFilter : UnitCoverFilter
    {
        private string test;
        public string Test
        {
            get { return test; }
            set { test = value; }
        }

        public GeneralMeasuresFilter(Resource resource, DTS dts)
            : base(resource, dts)
        {
            string tmpTest = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
            tmpTest = tmpTest.TrimEnd().TrimStart();
            // Trimmed, with inner whitespace runs collapsed to one space; a missing attribute
            // gives an empty test.
            tmpTest = System.Text.RegularExpressions.Regex.Replace(tmpTest, @"\s+", " ");
            this.test = tmpTest;
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            List<FactItem> finalItems = new List<FactItem>();

            foreach (FactItem item in itemsToFilter)
            {
                if (item.Concept.IsNumeric)
                {
                    // retrieve value from filter for single fact
                    string result = EvaluateExpression<string>(Test, variableSet, item.UnitRef.UnitElement);

                    // The result is compared with the exact text "true", so any other string
                    // counts as false.
                    if (Complement == false ? result.Equals("true") : result.Equals("true") == false)
                        finalItems.Add(item);
                }

            }
            return finalItems;
        }
    }
}
