using System.Collections;
using System.Collections.Generic;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Call side of xfi:context-segment, created by ContextSegmentXfi.
    /// </summary>
    public class ContextSegmentXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            
            
            XdmNode contextSegmentNode = null;

            //Casting the argument to XdmNode
            if (arguments[0].MoveNext())
            {
                XdmNode contextNode = (XdmNode)arguments[0].Current;
                // Uses the descendant axis rather than the child axis, so a segment nested at any
                // depth under the context is found, for example one inside an entity element.
                IEnumerator segmentNode = contextNode.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "segment"));

                // Only the last segment in document order is kept.
                while (segmentNode.MoveNext())
                {
                    contextSegmentNode = (XdmNode)segmentNode.Current;
                }

                if (contextSegmentNode == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                return contextSegmentNode.GetEnumerator();

            }

            else
            {
                
                // An empty argument sequence gives an empty sequence.
                return EmptyEnumerator.INSTANCE;
            }


        }

     
    }
}
