/*
 * Runs context-identifier. It looks at the xbrli:context children of the argument element and,
 * under a context, takes the first xbrli:identifier found at any depth. The node is returned as a
 * one-item sequence. An empty argument, or no identifier, gives an empty sequence.
 */
using Saxon.Api;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    public class ContextIdentifierXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            XdmNode resnode = null;
            // MoveNext both tests for an empty argument and positions the enumerator so that
            // Current yields the single element.
            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                // Only direct children are visited, so the argument is expected to be the element
                // that holds the contexts, not a context itself.
                IEnumerator i = source.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (i.MoveNext())
                {
                    XdmNode child = (XdmNode)i.Current;

                    // The descendant axis reaches an identifier nested inside entity; the break
                    // stops at the first one in document order.
                    IEnumerator k = child.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                    while (k.MoveNext())
                    {
                        resnode = (XdmNode)k.Current;
                        break;
                    }
                }
                if (resnode == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                // GetEnumerator on a node yields a sequence holding just that node.
                return (IXdmEnumerator)resnode.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
