/*
 * Takes an optional context element and looks among its direct children for an entity element in
 * the 2003 instance namespace. It returns that element as a one-item sequence, or an empty
 * sequence when the argument is empty or no entity child exists.
 */
using Saxon.Api;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Returns the xbrli:entity of the context given as the argument.
    /// </summary>
    public class ContextEntityXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            XdmNode resnode = null;
            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                IEnumerator k = source.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                while (k.MoveNext())
                {
                    resnode = (XdmNode)k.Current;
                    // The break keeps only the first entity child, so the result holds at most one
                    // node, as the trusted result type needs.
                    break;
                }
                if (resnode == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                return (IXdmEnumerator)resnode.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
