/*
 * Keeps each fact whose context has a forever period, or, when Complement is set, each fact whose
 * context does not, returning them in input order in a new list.
 */
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using Saxon.Api;
using System.Collections.Generic;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// A period filter for forever
    /// </summary>
    public class ForeverFilter : PeriodFilter
    {
        public ForeverFilter(Resource resource, DTS dts)
                : base(resource, dts)
        {
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> finalItems = new List<FactItem>();


            // checks if item has a forever period
            foreach (FactItem item in itemsToFilter)
            {
                Context context = item.ContextRef;

                // Complement only inverts the test; the facts themselves are neither changed nor
                // reordered.
                if (Complement == false)
                {
                    if (context.IsForeverPeriod)
                        finalItems.Add(item);
                }
                else
                {
                    if (!context.IsForeverPeriod)
                        finalItems.Add(item);
                }
            }

            return finalItems;
        }
    }
}
