using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// Base for filters that compare each fact with the value of another variable in the set.
    /// </summary>
    public abstract class MatchFilter : VariableDependentFilter
    {
        public MatchFilter(Resource resource, DTS dts)
            : base(resource, dts)
        {
            this.Variable = (string)resource.ResourceXElement.Attribute("variable") ?? string.Empty;
        }

        public override bool DependOnFactVariableValue
        {
            get { return true; }
        }

        internal override bool CheckMatch(VariableSet variableSet, FactItem itemToFilter, FactItem[] dependentVariableValues)
        {
            bool isOk = false;
            // по имени переменной фильтра находим индекс зависимой
            // переменной и берем ее значение из массива.

            int varIdx = variableSet.variableNamesAsItem.FindIndex(p => p == Variable);
            if (varIdx < 0)
                return false;

            FactItem factValue = dependentVariableValues[varIdx];

            // A missing or fallback value rejects the fact outright, even under Complement.
            if (factValue == null || factValue.IsFallback)
                return false;

            SetModelFact(factValue);
            isOk = CheckMatch(itemToFilter);

            // The subclass CheckMatch already applies Complement, so it is not applied again here.
            return isOk;
        }
    }
}
