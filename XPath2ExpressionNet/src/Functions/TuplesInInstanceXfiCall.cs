using System;
using System.Collections;
using System.Collections.Generic;
using Saxon.Api;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Call side of xfi:tuples-in-instance.
    /// </summary>
    public class TuplesInInstanceXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            /**
             * If the argument is a empty sequence, then the function returns an empty sequence. 
             */

            XdmValue tuplesInInstanceCollection = null;

            if (arguments[0].MoveNext())
            {
                XdmNode instanceNode = (XdmNode)arguments[0].Current;
                // Only direct children of the instance are considered, so tuples nested in other
                // tuples are left out.
                IEnumerator instanceElements = instanceNode.EnumerateAxis(XdmAxis.Child);
                ArrayList itemsInInstance = new ArrayList();

                while (instanceElements.MoveNext())
                {
                    XdmNode element = (XdmNode)instanceElements.Current;

                    if (element.NodeKind == XmlNodeType.Element)
                    {
                        IEnumerator attributes = element.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef"));

                        // A child is taken as a tuple when all three tests hold: it has no
                        // contextRef, and it is in neither the instance nor the
                        // linkbase namespace. This excludes context, unit and schemaRef elements
                        // as well as link elements.
                        if (!attributes.MoveNext() && !element.NodeName.ToXmlQualifiedName().Namespace.Equals(@"http://www.xbrl.org/2003/instance") && !element.NodeName.ToXmlQualifiedName().Namespace.Equals(@"http://www.xbrl.org/2003/linkbase"))
                        {
                            itemsInInstance.Add(element);
                        }
                    }
                }

                // Tuples keep document order, and when there are none the result is an empty
                // sequence.
                tuplesInInstanceCollection = new XdmValue(itemsInInstance);
                return tuplesInInstanceCollection.GetEnumerator();
            }

            else
            {
                return EmptyEnumerator.INSTANCE;
            }


        }

     
    }
}
