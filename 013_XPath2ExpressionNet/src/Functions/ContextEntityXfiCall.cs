using Saxon.Api;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Collects the xbrli:entity of the contexts that are direct children of the argument.
    /// </summary>
    public class ContextEntityXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            XdmNode resnode = new XdmNode();
            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                IEnumerator i = source.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                // The outer loop does not break, so when there are several contexts the entity of
                // the last one that has an entity is returned.
                while (i.MoveNext())
                {
                    XdmNode child = (XdmNode)i.Current;

                    IEnumerator k = child.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                    while (k.MoveNext())
                    {
                        resnode = (XdmNode)k.Current;
                        break;
                    }
                }
                IXdmEnumerator result = (IXdmEnumerator)resnode.GetEnumerator();


                return result;
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
