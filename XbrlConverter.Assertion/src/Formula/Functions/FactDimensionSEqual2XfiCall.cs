/*
 * Implements an XPath extension call that tells whether two facts carry the same explicit member
 * for a given dimension. For each fact node it reads contextRef and finds the matching
 * xbrli:context among the children of the dynamic context item. Under that context it takes the
 * first xbrldi:explicitMember whose dimension attribute equals the third argument. The string
 * values of the two members are then compared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class FactDimensionSequal2XfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            // Each MoveNext consumes the first item of its argument. The dimension is read as
            // text, so it must match the attribute's lexical value with its prefix, for example
            // "dim:Region". An empty third argument gives null, which matches no member.
            bool Atr1 = arguments[0].MoveNext();
            bool Atr2 = arguments[1].MoveNext();
            arguments[2].MoveNext();
            XdmNode explicitMemberAtr1, explicitMemberAtr2;
            string dimension = arguments[2].Current?.ToString();
            // If either fact argument is empty, the result is an empty sequence. Otherwise it is
            // true only when both contexts have a member for the dimension with equal text, and
            // false when either lacks one. Fact arguments must be nodes, since an atomic item
            // fails the cast.
            if (Atr1 && Atr2)
            {
                XdmNode Atr1_node = (XdmNode)arguments[0].Current;
                var Atr_1 = GetContextOfItem(context, Atr1_node)?.EnumerateAxis(XdmAxis.Descendant, new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));
                explicitMemberAtr1 = GetDimension(dimension, Atr_1);
                XdmNode Atr2_node = (XdmNode)arguments[1].Current;
                var Atr_2 = GetContextOfItem(context, Atr2_node)?.EnumerateAxis(XdmAxis.Descendant, new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));
                explicitMemberAtr2 = GetDimension(dimension, Atr_2);
                if (explicitMemberAtr1 !=null && explicitMemberAtr2!=null)
                {
                    if(explicitMemberAtr1.StringValue == explicitMemberAtr2.StringValue)
                        return new XdmAtomicValue(true).GetEnumerator();
                    else
                        return new XdmAtomicValue(false).GetEnumerator();
                }
                else
                    return new XdmAtomicValue(false).GetEnumerator();
            }
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }

        /// <summary>
        /// Walks the explicitMember elements and returns the first whose dimension attribute text
        /// equals the requested dimension. A null enumerator, which is passed when no context was
        /// found, gives null.
        /// </summary>
        private static XdmNode GetDimension(string dimension, IEnumerator explicitDimensionElements)
        {
            while (explicitDimensionElements != null && explicitDimensionElements.MoveNext())
            {
                XdmNode variableNode = (XdmNode)explicitDimensionElements.Current;
                IEnumerator variableNodeChildren = variableNode.EnumerateAxis(XdmAxis.Attribute);
                while (variableNodeChildren.MoveNext())
                {
                    var childNode = (XdmNode)variableNodeChildren.Current;
                    if (childNode.NodeName.LocalName.Equals("dimension") && childNode.StringValue == dimension)
                        return variableNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the fact's first contextRef attribute and scans only the direct xbrli:context
        /// children of the current context item, so that item has to be the instance root. It
        /// returns null when no context id matches.
        /// </summary>
        private XdmNode GetContextOfItem(DynamicContext context, XdmNode item1)
        {
            var atributes = item1.EnumerateAxis(XdmAxis.Attribute);
            string contextRefValue = "";
            while (atributes.MoveNext())
            {
                XdmNode atribute = (XdmNode)atributes.Current;
                if (atribute.NodeKind == XmlNodeType.Attribute && atribute.NodeName.LocalName.Equals("contextRef"))
                {
                    contextRefValue = atribute.StringValue;
                    break;
                }
            }
            // Without a contextRef the value stays empty, and only a context whose id attribute is
            // empty would match.
            var contexts = ((XdmNode)context.ContextItem).EnumerateAxis(Saxon.Api.XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));
            while (contexts.MoveNext())
            {
                var node = (XdmNode)contexts.Current;
                IEnumerator attrs = node.EnumerateAxis(XdmAxis.Attribute);
                while (attrs.MoveNext())
                {
                    var attr = (XdmNode)attrs.Current;
                    if (attr.NodeName.LocalName.Equals("id") && attr.StringValue == contextRefValue)
                        return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Two items are unequal when one is atomic and the other is a node. Two atomic items are
        /// compared by Equals on their unwrapped values.
        /// </summary>
        private bool SEqual(XdmItem item1, XdmItem item2)
        {
            XdmNode xdmNode1 = null;
            if (item1.IsAtomic() && !item2.IsAtomic() || !item1.IsAtomic() && item2.IsAtomic())
                return false;
            if (item1.IsAtomic() && item2.IsAtomic())
            {
                var atomicValue1 = item1.Unwrap();
                var atomicValue2 = item2.Unwrap();
                if (!atomicValue1.Equals(atomicValue2))
                    return false;
            }
            if (!item1.IsAtomic() && !item2.IsAtomic())
            {
                xdmNode1 = (XdmNode)item1.Simplify;
                var xdmNode2 = (XdmNode)item2.Simplify;
                XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
                manager.AddNamespace(xdmNode1.NodeName.Prefix, "");
                var xNancestor = ParseElement(xdmNode1.OuterXml, manager);
                var xNDecendant = XElement.Parse(xdmNode1.OuterXml);
                if (!XNode.DeepEquals(xNancestor, xNDecendant))
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Parses an XML fragment as an element, using a parser context whose namespace manager
        /// supplies prefix bindings that the fragment does not declare itself.
        /// </summary>
        public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
        {
            XmlParserContext context = new XmlParserContext(null, mngr, null, XmlSpace.None);
            return XElement.Load(new XmlTextReader(strXml, XmlNodeType.Element, context));
        }
    }
}
