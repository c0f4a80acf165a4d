/*
 * Pairs a fact variable with a name and a per-filter data entry for each of its variable-dependent
 * filters.
 */
using XbrlConverter.Assertion.Formula.Filters;
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Formula
{
    public class FactVariableCombinationData
    {
        public FactVariable Variable { get; internal set; }
        public string Name;
        public List<VariableDependentFilterCombinationData> variableDependentFilters;
        /// <summary>
        /// Each call replaces the filter list, keeping the variable's filter order; other filters
        /// are skipped, and Name is left untouched.
        /// </summary>
        public void SetVariable(FactVariable variable)
        {
            this.Variable = variable;
            variableDependentFilters = new List<VariableDependentFilterCombinationData>();
            foreach (Filter filter in variable.Filters)
            {
                if (filter is VariableDependentFilter)
                {
                    VariableDependentFilterCombinationData varDependentFilterData = new VariableDependentFilterCombinationData() { Filter = (VariableDependentFilter)filter };
                    variableDependentFilters.Add(varDependentFilterData);
                }
            }

        }
    }
}
