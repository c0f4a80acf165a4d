/*
 * Runs entity for a fact element. It reads the fact's contextRef attribute, then searches the
 * xbrli:context children of the dynamic context item for one whose id equals that value. The first
 * xbrli:entity child of that context is returned. The argument and the context item therefore play
 * different parts: the argument is the fact, and the context item is the node holding the
 * contexts, such as the instance root. An empty argument or a failed match gives an empty
 * sequence.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    public class EntityXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            XdmNode resnode = null;
            if ((arguments[0]).MoveNext())
            {

                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;

                // Attributes are scanned rather than fetched by name, so a contextRef in any
                // namespace is accepted.
                IEnumerator attributes = source.EnumerateAxis(XdmAxis.Attribute);
                //contextRef="c1"

                string contextRef = "";
                while (attributes.MoveNext())
                {
                    XdmNode attribute = (XdmNode)attributes.Current;
                    if (attribute.NodeKind == XmlNodeType.Attribute)
                    {
                        string localname = attribute.NodeName.LocalName;
                        // The comparison is on local name only; break keeps the first contextRef
                        // found.
                        if (localname.Equals("contextRef"))
                        {
                            contextRef = attribute.StringValue;
                            break;
                        }
                    }
                }

                // The search scope comes from the context item, not the argument; the cast throws
                // if the context item is an atomic value rather than a node.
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
                        // The id is also matched by local name alone.
                        if (localname.Equals("id"))
                        {
                            // Plain ordinal equality: contextRef "c1" matches id "c1" but not "C1"
                            // or " c1".
                            if (child2.StringValue == contextRef)
                            {

                                // Only direct entity children of the matched context are
                                // considered, and the inner break keeps the first.
                                IEnumerator k = child.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                                while (k.MoveNext())
                                {
                                    resnode = (XdmNode)k.Current;
                                    break;
                                }
                                // This leaves the attribute loop of the matched context; the outer
                                // loop moves on to the next context element.
                                break;
                            }
                        }

                    }
                }
                // When nothing matched, resnode is still null and an empty sequence is returned.
                if (resnode == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                // The entity node is returned as a one-item sequence.
                return (IXdmEnumerator)resnode.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
