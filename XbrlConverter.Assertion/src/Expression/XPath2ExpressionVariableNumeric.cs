/*
 * An expression variable over a FactItem that passes its name, value and sequence flag to the
 * generic base and also keeps a flag for use in arithmetic expressions.
 */
using Saxon.Api;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Expression
{
    internal class XPath2ExpressionVariableNumeric : XPath2ExpressionVariable<FactItem>
    {
        bool varsInArifmeticExpression;

        /// <summary>
        /// Both flags default to false, so callers may give just a name and a fact.
        /// </summary>
        public XPath2ExpressionVariableNumeric(string name, FactItem value, bool bindAsSequence = false, bool varsInArifmeticExpression = false)
            :base(name, value, bindAsSequence)
        {
            this.varsInArifmeticExpression = varsInArifmeticExpression;
        }

        /// <summary>
        /// Value comes unchanged from the base class.
        /// </summary>
        public override XdmValue GetXdmValue()
        {
            return base.GetXdmValue();
        }

    }
}
