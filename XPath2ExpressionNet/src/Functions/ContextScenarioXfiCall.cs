using System.Collections;
using System.Collections.Generic;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Call side of xfi:context-scenario, created by ContextScenarioXfi.
    /// </summary>
    public class ContextScenarioXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {


            XdmNode contextScenarioNode = null;

            //Casting the argument to XdmNode
            if (arguments[0].MoveNext())
            {
                
                XdmNode contextNode = (XdmNode)arguments[0].Current;
                // Searches all descendants, so a scenario at any depth below the context node is
                // found.
                IEnumerator scenarioNode = contextNode.EnumerateAxis(XdmAxis.Descendant, new QName("http://www.xbrl.org/2003/instance", "scenario"));

                // When several scenarios match, the last in document order wins.
                while (scenarioNode.MoveNext())
                {
                    contextScenarioNode = (XdmNode)scenarioNode.Current;
                }

                if (contextScenarioNode == null)
                {
                    return EmptyEnumerator.INSTANCE;
                }
                return contextScenarioNode.GetEnumerator();

            }

            else
            {

                // An empty argument sequence gives an empty sequence.
                return EmptyEnumerator.INSTANCE;
            }


        }


    }
}
