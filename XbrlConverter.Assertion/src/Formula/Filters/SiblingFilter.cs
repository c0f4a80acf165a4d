using System.Collections.Generic;
using System.Text.RegularExpressions;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using System;
using log4net;
namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// The Sibling Filter
    /// </summary>
    public class SiblingFilter : Filter
    {
        /// <summary>
        /// The variable
        /// </summary>
        private string _variable;
        public string Variable
        {
            get
            {
                return _variable;
            }
            set
            {
                _variable = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SiblingFilter"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="dts">The DTS.</param>
        public SiblingFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            // The variable name is trimmed and its whitespace collapsed; a missing attribute gives
            // an empty name.
            string tempVariable = (string)resource.ResourceXElement.Attribute("variable") ?? string.Empty;
            tempVariable = tempVariable.TrimEnd().TrimStart();
            tempVariable = Regex.Replace(tempVariable, @"\s+", " ");
            this._variable = tempVariable;
        }

        /// <summary>
        /// Evaluates the filter.
        /// </summary>
        /// <param name="variableSet">The variable set.</param>
        /// <param name="itemsToFilter">The items to filter.</param>
        /// <param name="dts">The DTS.</param>
        /// <returns></returns>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem item in itemsToFilter)
            {
                // The sibling variable's facts are filtered again for every input item, so the
                // cost grows with the input count times the number of facts.
                FactVariable factVariable = variableSet.GetFactVariable(Variable, variableSet);
                List<FactItem> facts = GetItems(InstanceDocument.Instance.Facts);
                List<FactItem> items = variableSet.FilteringFacts(variableSet, factVariable, facts);
                for (int i = 0; i < items.Count; i++)
                {
                    // A fact matches when its XML parent equals the parent of any fact the named
                    // variable selects. In complement mode a fact is kept only when none of those
                    // parents equals its own.
                    if (!this.Complement && item.FactElement.Parent.Equals(items[i].FactElement.Parent))
                    {
                        result.Add(item);
                        break;
                    }
                    else if (Complement && item.FactElement.Parent.Equals(items[i].FactElement.Parent))
                    {
                        break;
                    }
                    else if (Complement && i == items.Count - 1)
                    {
                        result.Add(item);
                    }
                }
            }
            return result;
        }
    }
}
