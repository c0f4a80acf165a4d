using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Api;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Call side of xfi:items-in-instance.
    /// </summary>
    public class ItemsInInstanceXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            /**
            If the argument is a empty sequence, then the function returns an empty sequence. 
            */


            XdmValue itemsInInstanceCollection = null;

            if (arguments[0].MoveNext())
            {
                XdmNode instanceNode = (XdmNode)arguments[0].Current;
                // Only direct children are examined, so facts nested inside tuples are not
                // returned.
                IEnumerator instanceElements = instanceNode.EnumerateAxis(XdmAxis.Child);
                ArrayList itemsInInstance = new ArrayList();

                while (instanceElements.MoveNext())
                {
                    XdmNode element = (XdmNode)instanceElements.Current;

                    // Text, comment and processing-instruction children are skipped.
                    if (element.NodeKind == XmlNodeType.Element)
                    {
                        // An element counts as an item exactly when it carries a contextRef
                        // attribute, which is unqualified.
                        IEnumerator attributes = element.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef"));

                        if (attributes.MoveNext())
                        {
                            itemsInInstance.Add(element);
                        }
                    }
                }

                // Items keep document order, and an instance with none yields an empty sequence.
                itemsInInstanceCollection = new XdmValue(itemsInInstance);
                return itemsInInstanceCollection.GetEnumerator();
            }

            else
            {
                return EmptyEnumerator.INSTANCE;
            }


        }

     
    }
}
