/*
 * Evaluates an XPath extension function that compares two sequences item by item in position and
 * returns a single boolean. Call returns false at once when the lengths differ. Otherwise
 * EqualXdmValues walks both lists by index and SEqual decides each pair. Atomic values are
 * compared through the Saxon values underneath, nodes by comparing parsed XElement trees, and an
 * atomic value against a node is never equal. An empty first argument gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Api;
using XPath2ExpressionNet.Utilities;
using net.sf.saxon.om;
using System.Xml;
using System.Xml.Linq;

namespace XPath2ExpressionNet.Functions
{
    public class SEqualXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            XdmAtomicValue result = null;

            if (arguments[0].MoveNext())
            {
                XdmValue nodesFirst = arguments[0].ToXdmValue(arguments[0].Current);
                XdmValue nodesSecond = arguments[1].ToXdmValue();

                if (!(nodesFirst.Count.Equals(nodesSecond.Count)))
                {

                    result = new XdmAtomicValue(false);
                    return result.GetEnumerator();
                }
       
                else if(!EqualXdmValues(nodesFirst,nodesSecond))
                {
                    result = new XdmAtomicValue(false);
                    return result.GetEnumerator();
                }
                else
                {
                    result = new XdmAtomicValue(true);
                    return result.GetEnumerator();
                }

             

            }     

            else
            {

                return EmptyEnumerator.INSTANCE;
            }


        }


        private bool EqualXdmValues(XdmValue left, XdmValue right)
        {
            // Call has already made the counts equal, so indexing the right list within left's
            // bounds stays in range.
            for (int i = 0; i < left.Count; i++)
            {
                if(!SEqual((XdmItem)(left.GetList()[i]), (XdmItem)(right.GetList()[i])))
                {
                    return false;
                }
            }
            return true;
        }


        private bool SEqual(XdmItem item1, XdmItem item2)
        {

            XdmNode simpleItem1 = null;
            XdmNode simpleItem2 = null;

            // An atomic value paired with a node is unequal, for example the number 1 against an
            // element holding 1.
            if ( (item1.IsAtomic()) && !(item2.IsAtomic()) || !(item1.IsAtomic()) && (item2.IsAtomic()))
            {
                return false;
            }

            if (item1.IsAtomic() && item2.IsAtomic())
            {
                // Unwrap exposes the underlying Saxon values, so equality here is whatever their
                // Equals defines.
                Sequence wrappedValue1 = item1.Unwrap();
                Sequence wrappedValue2 = item2.Unwrap();

                if (!wrappedValue1.Equals(wrappedValue2))
                {
                    return false;
                }


            }

            if (!(item1.IsAtomic()) && !(item2.IsAtomic()))
            {


                simpleItem1 = (XdmNode)item1.Simplify;
                simpleItem2 = (XdmNode)item2.Simplify;

                XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
                // Only the left side goes through ParseElement with this manager, which binds the
                // left element's prefix to an empty namespace; the right side is read by plain
                // XElement.Parse.
                manager.AddNamespace(simpleItem1.NodeName.Prefix, "");
                XElement left = ParseElement(simpleItem1.OuterXml, manager);
                XElement right = XElement.Parse(simpleItem2.OuterXml);


                // XNode.DeepEquals compares names, attributes and children in order, so any
                // difference in child order makes the result false.
                if (!XNode.DeepEquals(left, right))
                {

                    return false;

                }

                return true;

            }

            // Only two atomic values that passed the Equals test reach this line, as the node case
            // returns above.
            return true;
        }



        public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
        {
            XmlParserContext parserContext = new XmlParserContext(null, mngr, null, XmlSpace.None);

            XmlTextReader reader = new XmlTextReader(strXml, XmlNodeType.Element, parserContext);
            // Setting XmlResolver to null stops the reader from fetching any external resources
            // while loading.
            reader.XmlResolver = null;
            // Whitespace-only text is dropped, as XElement.Parse drops it for the right side.
            reader.WhitespaceHandling = WhitespaceHandling.None;

            return XElement.Load(reader);
        }


    }
}
