/*
 * Keeps facts whose context entity identifier has a given scheme and value. Both are written as
 * expressions in the resource's scheme and value attributes and evaluated against each fact's
 * context element. In complement mode it keeps the facts where either part differs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// The Entity Identifier Filter (Specific Identifier)
    /// </summary>
    public class SpecificIdentifierFilter : Filter
    {
        /// <summary>
        /// The scheme
        /// </summary>
        private string scheme;
        public string Scheme
        {
            get
            {
                return scheme;
            }
            set
            {
                scheme = value;
            }
        }

        /// <summary>
        /// The value
        /// </summary>
        private string value;
        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificIdentifierFilter"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="dts">The DTS.</param>
        public SpecificIdentifierFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            // A missing attribute becomes an empty string. Each value is trimmed and has inner
            // whitespace runs collapsed, so "  concat('a',\n 'b') " becomes "concat('a', 'b')".
            string tempScheme = (string)resource.ResourceXElement.Attribute("scheme") ?? string.Empty;
            tempScheme = tempScheme.TrimEnd().TrimStart();
            tempScheme = Regex.Replace(tempScheme, @"\s+", " ");
            this.scheme = tempScheme;
            string tempValue = (string)resource.ResourceXElement.Attribute("value") ?? string.Empty;
            tempValue = tempValue.TrimEnd().TrimStart();
            tempValue = Regex.Replace(tempValue, @"\s+", " ");
            this.value = tempValue;
        }

        /// <summary>
        /// Evaluates the filter.
        /// </summary>
        /// <param name="variableSet">The variable set.</param>
        /// <param name="itemsToFilter">The items to filter.</param>
        /// <param name="dts">The dts.</param>
        /// <returns></returns>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem item in itemsToFilter)
            {
                // Both expressions are re-evaluated for every fact with no variable set, so they
                // can depend on the context but not on bound variables. The results are compared
                // with the context's IdentifierScheme and Identifier by ordinal string equality.
                string schemeValue = this.EvaluateExpression<string>(Scheme, null, item.ContextRef.ContextElement);
                string valueValue = this.EvaluateExpression<string>(Value, null, item.ContextRef.ContextElement);
                // A fact passes only when both scheme and value match. In complement mode one
                // mismatch is enough; for example, the right scheme with a different identifier is
                // kept.
                if (!Complement && (schemeValue.Equals(item.ContextRef.IdentifierScheme) && valueValue.Equals(item.ContextRef.Identifier)))
                {
                    result.Add(item);
                }
                else if (Complement && (!(schemeValue.Equals(item.ContextRef.IdentifierScheme) && valueValue.Equals(item.ContextRef.Identifier))))
                {
                    result.Add(item);
                }
            }
            return result;
        }

    }
}
