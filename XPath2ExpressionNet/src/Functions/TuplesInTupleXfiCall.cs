/*
 * Returns, as an XPath extension function, the direct child elements of the node given as first
 * argument that lack a contextRef attribute, in document order. An empty argument yields an empty
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Api;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    public class TuplesInTupleXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            XdmValue tuplesInTupleCollection = null;

            if (arguments[0].MoveNext())
            {
                XdmNode instanceNode = (XdmNode)arguments[0].Current;
                // Only direct children are read, so elements nested inside a returned element are
                // not included.
                IEnumerator instanceElements = instanceNode.EnumerateAxis(XdmAxis.Child);
                ArrayList itemsInInstance = new ArrayList();

                while (instanceElements.MoveNext())
                {
                    XdmNode element = (XdmNode)instanceElements.Current;

                    // Non-element children such as text are skipped before the attribute test.
                    if (element.NodeKind == XmlNodeType.Element)
                    {
                        IEnumerator attributes = element.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef"));

                        // Every child element without a contextRef is returned, with no
                        // namespace filter as in TuplesInInstanceXfiCall, so any such child
                        // element counts as a tuple here.
                        if (!attributes.MoveNext())
                        {
                            itemsInInstance.Add(element);
                        }
                    }
                }

                // If every child element carries contextRef, or there are no child elements, the
                // result is an empty sequence.
                tuplesInTupleCollection = new XdmValue(itemsInInstance);
                return tuplesInTupleCollection.GetEnumerator();
            }

            else
            {
                return EmptyEnumerator.INSTANCE;
            }


        }

     
    }
}
