/*
 * Pairs a fact variable with wrapper data for each of its variable-dependent filters.
 */
namespace XBRLConverter.Assertion.Formula
{
    using System.Collections.Generic;
    using XBRLConverter.Assertion.Formula.Filters;
    using XBRLConverter.Assertion.Utilities;

    public class FactVariableCombinationData
    {
        /// <summary>
        /// Name is a public field that SetVariable does not set.
        /// </summary>
        public string Name;
        public List<VariableDependentFilterCombinationData> variableDependentFilters;
        public FactVariable Variable { get; internal set; }

        /// <summary>
        /// Each call replaces the list. Only the variable's top-level filters are examined, in
        /// order, so filters nested inside other filters are not wrapped.
        /// </summary>
        public void SetVariable(FactVariable variable)
        {
            this.Variable = variable;

            this.variableDependentFilters = new List<VariableDependentFilterCombinationData>();
            foreach (Filter f in variable.Filters)
            {
                if (f is VariableDependentFilter)
                {
                    VariableDependentFilterCombinationData vdc = new VariableDependentFilterCombinationData()
                    {
                        Filter = (VariableDependentFilter)f
                    };
                    this.variableDependentFilters.Add(vdc);
                }
            }
        }
    }
}
