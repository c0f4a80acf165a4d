/*
 * Runs entity-identifier. It returns the xbrli:identifier child of the argument element as a
 * one-item sequence, or an empty sequence when the argument is empty or has no such child.
 */
using Saxon.Api;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    public class EntityIdentifierXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            XdmNode resnode = null;
            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;

                // Only direct children are searched, so the argument is expected to be the entity
                // element itself.
                IEnumerator i = source.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                while (i.MoveNext())
                {
                    // There is no break, so resnode ends as the last identifier child in document
                    // order.
                    resnode = (XdmNode)i.Current;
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
