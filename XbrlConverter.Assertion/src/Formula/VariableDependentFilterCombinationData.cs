/*
 * Holds one variable-dependent filter together with a model variable index and a value, with no
 * logic of its own.
 */
using XbrlConverter.Assertion.Formula.Filters;

namespace XbrlConverter.Assertion.Formula
{
    public class VariableDependentFilterCombinationData
    {
        public VariableDependentFilter Filter;
        public int modelVariableIndex;
        public string modelValue;
    }
}
