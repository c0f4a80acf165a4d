/*
 * Runs identifier-value. It returns the string value of the argument element as one xs:string, or
 * an empty sequence when the argument is empty.
 */
using Saxon.Api;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    public class IdentifierValueXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            string res = null;

            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                // StringValue joins all descendant text, so <identifier>ABC</identifier> gives
                // "ABC"; whitespace is not trimmed here.
                res = source.StringValue;
                XdmAtomicValue result = new XdmAtomicValue(res);
                return (IXdmEnumerator)result.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
