/*
 * Resolves the XBRL context of a fact as an XPath extension function call. It reads the contextRef
 * attribute of the first argument's node, then scans the xbrli:context children of the dynamic
 * context item for one whose id equals that value. It returns the matched context element, or an
 * empty sequence when there is no argument node or no matching context.
 */
using System;
using System.Xml;
using Saxon.Api;

namespace XBRLConverter.Expression.Functions
{

    public class ContextXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, DynamicContext context)
        {
            XdmNode returnContext = null;

            // Only the first item of the first argument is used, and an empty argument yields an
            // empty sequence.
            if (arguments[0].MoveNext())
            {
                XdmNode node = (XdmNode)arguments[0].Current;
                System.Collections.IEnumerator nodesIter = node.EnumerateAxis(XdmAxis.Attribute);
                string contextId = "";
                while (nodesIter.MoveNext())
                {
                    XdmNode nodeChild = (XdmNode)nodesIter.Current;
                    if (nodeChild.NodeKind == XmlNodeType.Attribute)
                    {
                        string name = nodeChild.NodeName.LocalName;
                        if (name.Equals("contextRef"))
                        {
                            contextId = nodeChild.StringValue;
                            break;
                        }
                    }
                }

                // The context item is cast to a node, so the function must be evaluated with a
                // node whose children hold the context elements, such as the instance root.
                XdmNode searchNode = (XdmNode)context.ContextItem;
                System.Collections.IEnumerator retNodesIter = searchNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
                while (retNodesIter.MoveNext())
                {
                    XdmNode nodeChild = (XdmNode)retNodesIter.Current;
                    System.Collections.IEnumerator attrIter = nodeChild.EnumerateAxis(XdmAxis.Attribute);
                    while (attrIter.MoveNext())
                    {
                        XdmNode nodeAttr = (XdmNode)attrIter.Current;
                        string name = nodeAttr.NodeName.LocalName;
                        if (name.Equals("id"))
                        {
                            // Ids are compared as exact, case-sensitive strings.
                            if (nodeAttr.StringValue == contextId)
                            {
                                returnContext = nodeChild;
                                break;
                            }
                        }
                    }
                }
                if (returnContext == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                IXdmEnumerator _iter = returnContext.GetEnumerator();

                return _iter;
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }

        }

    }
}
