/*
 * Collects the direct child elements of the node given as first argument that carry a contextRef
 * attribute, and returns them as a sequence in document order. An empty argument gives an empty
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Api;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    public class ItemsInTupleXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            XdmValue itemsInTupleCollection = null;

            if (arguments[0].MoveNext())
            {
                XdmNode instanceNode = (XdmNode)arguments[0].Current;
                // Only the child axis is read, so elements nested further down are not returned.
                IEnumerator instanceElements = instanceNode.EnumerateAxis(XdmAxis.Child);
                ArrayList itemsInInstance = new ArrayList();

                while (instanceElements.MoveNext())
                {
                    XdmNode element = (XdmNode)instanceElements.Current;

                    // Text, comment and other non-element children are passed over, so only
                    // elements are tested for the attribute.
                    if (element.NodeKind == XmlNodeType.Element)
                    {
                        // A child counts as an item exactly when it has a contextRef attribute,
                        // which is unqualified.
                        IEnumerator attributes = element.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef"));

                        if (attributes.MoveNext())
                        {
                            itemsInInstance.Add(element);
                        }
                    }
                }

                // A node with no matching children gives an empty sequence.
                itemsInTupleCollection = new XdmValue(itemsInInstance);
                return itemsInTupleCollection.GetEnumerator();
            }

            else
            {
                return EmptyEnumerator.INSTANCE;
            }


        }

     
    }
}
