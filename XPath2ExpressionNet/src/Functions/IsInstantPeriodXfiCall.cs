/*
 * Runs is-instant-period on a period element. It returns xs:boolean true when the element has a
 * direct xbrli:instant child and false otherwise. An empty argument gives an empty sequence.
 */
using Saxon.Api;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    public class IsInstantPeriodXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            bool isStartDate = false;
            if ((arguments[0]).MoveNext()) {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                IEnumerator i = source.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "instant"));
                // Only the existence of an instant child matters; its content is not read or
                // validated.
                if ((i).MoveNext()) {
                    isStartDate = true;
                }
                    

                // A bool passed to XdmAtomicValue becomes an xs:boolean item.
                XdmAtomicValue result = new XdmAtomicValue(isStartDate);
                return (IXdmEnumerator)result.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
