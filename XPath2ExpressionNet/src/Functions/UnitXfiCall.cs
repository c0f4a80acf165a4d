using System;
using System.Collections;
using System.Xml;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Reads the fact's unitRef and finds the xbrli:unit child of the context item with that id. It
    /// returns that unit.
    /// </summary>
    public class UnitXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, DynamicContext context)
        {
            IXdmEnumerator returnNodes;
            // Stays null if nothing matches, and the result is then empty.
            XdmNode returnNode = null;
            
            // An empty argument sequence gives an empty result.
            if (arguments[0].MoveNext())
            {
                XdmNode node = (XdmNode) arguments[0].Current;
                IEnumerator      nodesIter = node.EnumerateAxis(XdmAxis.Attribute);
                string            contextId = "";
                while (nodesIter.MoveNext()) {
                    XdmNode nodeChild = (XdmNode)nodesIter.Current;
                    if (nodeChild.NodeKind == XmlNodeType.Attribute)
                    {
                        string name = nodeChild.NodeName.LocalName;
                        // Only the local name is matched, and the first unitRef wins. Without one,
                        // the id to find stays empty.
                        if (name.Equals("unitRef"))
                        {
                            contextId = nodeChild.StringValue;
                            break;
                        }
                    }
                }

                // Only direct children of the context item are searched, so it must hold the
                // units.
                XdmNode        searchNode = (XdmNode)context.ContextItem;
                IEnumerator retNodesIter = searchNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unit"));
                while (retNodesIter.MoveNext())
                {
                    XdmNode nodeChild = (XdmNode) retNodesIter.Current;
                    IEnumerator attrIter = nodeChild.EnumerateAxis(XdmAxis.Attribute);
                    while (attrIter.MoveNext())
                    {
                        XdmNode nodeAttr = (XdmNode) attrIter.Current;
                        string name = nodeAttr.NodeName.LocalName;
                        if (name.Equals("id"))
                        {
                            if (nodeAttr.StringValue == contextId)
                            {
                                returnNode = nodeChild;
                                // Ends only this unit's attribute scan. Later units are still
                                // checked.
                                break;
                            }
                        }
                    }
                }
                if (returnNode == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                returnNodes = returnNode.GetEnumerator();
                return returnNodes;
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }

        }
    }

}
