/*
 * Runs identifier for a fact element. It reads the fact's contextRef attribute, then finds the
 * xbrli:context child of the dynamic context item whose id equals that value. From that context it
 * returns the first xbrli:identifier at any depth. The argument supplies the fact, while the
 * context item must be the node holding the contexts. An empty argument gives an empty sequence.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    public class IdentifierXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            XdmNode resnode = null;
            if ((arguments[0]).MoveNext())
            {

                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;

                // Attributes are scanned by local name, so a contextRef in any namespace is
                // accepted.
                IEnumerator attributes = source.EnumerateAxis(XdmAxis.Attribute);
                //contextRef="c1"

                string contextRef = "";
                while (attributes.MoveNext())
                {
                    XdmNode attribute = (XdmNode)attributes.Current;
                    if (attribute.NodeKind == XmlNodeType.Attribute)
                    {
                        string localname = attribute.NodeName.LocalName;
                        // Break keeps the first contextRef attribute found.
                        if (localname.Equals("contextRef"))
                        {
                            contextRef = attribute.StringValue;
                            break;
                        }
                    }
                }

                // The contexts are searched under the context item, not under the argument; the
                // cast throws if the context item is an atomic value.
                XdmNode node = (XdmNode)context.ContextItem;
                IEnumerator i = node.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (i.MoveNext())
                {
                    XdmNode child = (XdmNode)i.Current;
                    IEnumerator j = child.EnumerateAxis(XdmAxis.Attribute);
                    while (j.MoveNext())
                    {
                        XdmNode child2 = (XdmNode)j.Current;
                        string localname = child2.NodeName.LocalName;
                        // The id attribute is matched by local name only.
                        if (localname.Equals("id"))
                        {
                            // Ordinal string equality: contextRef "c1" matches only an id of
                            // exactly "c1".
                            if (child2.StringValue == contextRef)
                            {

                                // The descendant axis reaches the identifier inside the context's
                                // entity element; the inner break keeps the first in document
                                // order.
                                IEnumerator k = child.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "identifier"));
                                while (k.MoveNext())
                                {
                                    resnode = (XdmNode)k.Current;
                                    break;
                                }
                                // This ends the attribute scan of the matched context; the outer
                                // loop then moves on to the next context element.
                                break;
                            }
                        }

                    }
                }
                // If no context matched, an empty sequence is returned.
                if (resnode == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                // The identifier node is returned as a one-item sequence.
                return (IXdmEnumerator)resnode.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
