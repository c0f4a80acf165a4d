using System.Collections.Generic;
using System.Text.RegularExpressions;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// The entity filter with specific scheme
    /// </summary>
    public class SpecificSchemeFilter : Filter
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
        /// Initializes a new instance of the <see cref="SpecificSchemeFilter"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="dts">The DTS.</param>
        public SpecificSchemeFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            string tempScheme = (string)resource.ResourceXElement.Attribute("scheme") ?? string.Empty;
            tempScheme = tempScheme.TrimEnd().TrimStart();
            tempScheme = Regex.Replace(tempScheme, @"\s+", " ");
            this.scheme = tempScheme;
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
            // The formula namespaces are assigned before evaluation so that prefixes in the scheme
            // expression resolve.
            this.namespaces = dts.DtsFormula.Namespaces;

            List<FactItem> result = new List<FactItem>();

            foreach (FactItem item in itemsToFilter)
            {
              string schemeValue = this.EvaluateExpression<string>(Scheme, null, item.ContextRef.ContextElement);
               
                // The comparison is ordinal string equality against the context's identifier
                // scheme; complement keeps every fact whose scheme differs.
                if (!(Complement) && schemeValue.Equals(item.ContextRef.IdentifierScheme))
                {
                  
                        result.Add(item);
                 
                }
                else if ((Complement) && (!(schemeValue.Equals(item.ContextRef.IdentifierScheme))))
                {
                   
                        result.Add(item);

                 
                }
            }
            return result;
        }
    }
}
