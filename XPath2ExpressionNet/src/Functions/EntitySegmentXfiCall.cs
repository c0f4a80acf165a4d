/*
 * Finds the segment child of the node passed to an XPath extension function. The node's child
 * elements named segment in the XBRL 2003 instance namespace are scanned, and the one found is
 * returned, or an empty sequence when none is found or the argument is empty.
 */
using System.Collections;
using System.Collections.Generic;
using Saxon.Api;
using System.Xml.Schema;

namespace XPath2ExpressionNet.Functions
{
    public class EntitySegmentXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            

            XdmNode entitySegment = null;
     

            if (arguments[0].MoveNext())
            {
                XdmNode entityNode = (XdmNode)arguments[0].Current;
                IEnumerator segments = entityNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "segment"));

                // Each match overwrites the previous one, so if there are several segment children
                // only the final one is returned.
                while (segments.MoveNext())
                {
                    entitySegment = (XdmNode)segments.Current;

                    
                }

                if (entitySegment == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                return entitySegment.GetEnumerator();
            }


            else
            {
                return EmptyEnumerator.INSTANCE;
            }


        }


    }
}
