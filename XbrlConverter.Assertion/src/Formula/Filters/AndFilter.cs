/*
 * Combines sub-filters with a logical AND, either over a whole list of facts in EvaluateFilter or
 * for one fact at a time in CheckMatch. DependOnFactVariableValue decides which path does the
 * work, and the other path lets everything through.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class AndFilter : BooleanFilter
    {
        public AndFilter(Resource resource, DTS dts) : base(resource, dts)
        {

        }
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            if (DependOnFactVariableValue)
                return itemsToFilter;
            // With no sub-filters the input comes back unchanged, and Complement is not applied.
            if (SubFilters.Count == 0)
                return itemsToFilter;
            else
            {
                // Each sub-filter narrows the output of the previous one. Complement keeps the
                // facts that the conjunction drops.
                var conjunction = itemsToFilter;
                foreach (var filter in SubFilters)
                {
                    conjunction = filter.EvaluateFilter(variableSet, conjunction, dts);
                }
                // Example: the input is A, B, C; the first sub-filter keeps A and B and the second
                // keeps B, so the result is B, or A and C with Complement. Membership is tested
                // with List.Contains, which uses FactItem's Equals.
                if (Complement)
                    return itemsToFilter.FindAll(item => !conjunction.Contains(item));
                return conjunction;
            }
        }
        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            if (!DependOnFactVariableValue)
                return true;
            // With no sub-filters every fact matches, and Complement is not applied.
            if (SubFilters.Count == 0) return true;
            bool matchFlag = true;
            foreach (var filter in SubFilters)
            {
                var match = filter.CheckMatch(variableSet, itemToFilter, dependentVariableValues);
                matchFlag = matchFlag && filter.CheckMatch(variableSet, itemToFilter, dependentVariableValues);
            }
            if (Complement)
                return !(matchFlag);
            else
                return matchFlag;
        }
    }
}
