/*
 * Supplies a fact's XDM value for binding. When the fact's Type is null or IsNumeric is true, the
 * value is passed through TryConvertToDecimal; otherwise the plain base value is returned.
 */
using log4net;
using XBRLConverter.Assertion.Utilities;
using XBRLConverter.Assertion.Instance;
using Saxon.Api;

namespace XBRLConverter.Assertion.Expression
{
    internal class XPath2ExpressionVariableNumeric : XPath2ExpressionVariable<FactItem> {
        public XPath2ExpressionVariableNumeric(string name, FactItem value, bool bindAsSequence = false) : base(name, value, bindAsSequence) {

        }

        public override XdmValue GetXdmValue() {
            if (Value.Type == null || Value.IsNumeric) {
                return base.GetXdmValue().TryConvertToDecimal();
            }
            return base.GetXdmValue();
        }
    }
}
