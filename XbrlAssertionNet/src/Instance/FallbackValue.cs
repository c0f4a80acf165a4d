/*
 * Holds the value a fact item takes when a fallback applies, either given directly or computed
 * from an expression string evaluated against a context node. The explicit IFactItem.IsFallback
 * returns true, unlike the interface default.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Instance
{
    public class FallbackValue : IFactItem
    {
        private readonly XdmValue xdmValue;

        public FallbackValue(XdmValue xdmValue){
            this.xdmValue = xdmValue;
        }

        public FallbackValue(IExpressionFactory expressionFactory,IExpressionContextFactory expressionContextFactory, XdmNode context, string value)
        {
            string text = (value == null) ? "" : value.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                if ("()".Equals(text))
                {
                    xdmValue = XdmEmptySequence.INSTANCE;
                    return;
                }

                // The untrimmed original text is compiled with an empty second argument and
                // evaluated against the given node with no variables; only the string form of the
                // result is kept.
                IExpression expression = expressionFactory.GetExpression(value, "");
                string valueString = expression.EvaluateExpression(expressionContextFactory.GetExpressionContext(context), new List<IExpressionVariable>()).GetString();
                // Whole-number results become integer atoms and all others become strings: "42"
                // gives the int 42, while "4.2" fails int.TryParse and stays the string "4.2".
                xdmValue = int.TryParse(valueString, out int number) ? new XdmAtomicValue(number) : new XdmAtomicValue(valueString);
            }
            else
            {
                xdmValue = null;
            }
        }

        /// <summary>
        /// This property does not override the interface's IsFallback() method; the explicit
        /// implementation below answers calls made through IFactItem.
        /// </summary>
        public bool IsFallback=> true;
        bool IFactItem.IsFallback() => true;
        public string Value => xdmValue.ToString();

        public XdmValue GetXdmValue()
        {
            return xdmValue;
        }

        public override bool Equals(object o)
        {
            if (this == o) return true;
            // Requires an exact runtime type match, then compares values with object.Equals, so
            // two null values compare equal.
            if ((o == null) || (GetType() != o.GetType())) return false;
            FallbackValue that = (FallbackValue) o;
            return Equals(xdmValue, that.xdmValue);
        }

        public override int GetHashCode()
        {
            return xdmValue == null ? 0 : xdmValue.GetHashCode();
        }
    }
}
