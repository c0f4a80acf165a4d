/*
 * Evaluates an XPath extension function that tells whether two sequences hold the same items
 * irrespective of order, and returns a single boolean. Both arguments are turned into XdmValue
 * through the ToXdmValue helpers, and lengths are compared first. Then each list is checked for
 * containment in the other. An empty first argument yields an empty result instead of a boolean.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Saxon.Api;
using XPath2ExpressionNet.Utilities;

namespace XPath2ExpressionNet.Functions
{
    public class IdenticalNodesXfiCall : ExtensionFunctionCall
    {

        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {

            XdmAtomicValue result=null;

            if (arguments[0].MoveNext())
            {
                // MoveNext has already advanced this enumerator, so its Current item is passed to
                // ToXdmValue; the second enumerator has not been moved and is converted without
                // one.
                XdmValue nodesFirst = arguments[0].ToXdmValue(arguments[0].Current);
                XdmValue nodesSecond = arguments[1].ToXdmValue();

                  
                
                if (!(nodesFirst.Count.Equals(nodesSecond.Count)))
                {
                    
                    result = new XdmAtomicValue(false);
                    return result.GetEnumerator();
                }

                else
                {
                    IList firstList = nodesFirst.GetList();
                    IList secondList = nodesSecond.GetList();
                    
                    // Each item of either list must be contained in the other. Order does not
                    // matter, so with equal lengths, (a, b) compared with (b, a) is true, while
                    // (a, a) compared with (a, b) is false.
                    foreach (XdmItem item in firstList)
                    {

                        // Membership rests on the list's Contains, which compares items through
                        // Equals.
                        bool shouldBeTrue = secondList.Contains(item);
                        if (!shouldBeTrue)
                        {
                            result = new XdmAtomicValue(false);
                            return result.GetEnumerator();

                        }
                    }
                    // Counts of repeated items are not matched: (a, a, b) against (a, b, b) has
                    // equal lengths and passes both loops, so the result is true.
                    foreach (XdmItem item in secondList)
                    {
                        if (!firstList.Contains(item))
                        {
                            result = new XdmAtomicValue(false);
                            return result.GetEnumerator();
                        }
                    }

                    result = new XdmAtomicValue(true);
                    return result.GetEnumerator();
                }

             

            }     

            else
            {

                return EmptyEnumerator.INSTANCE;
            }


        }


    }
}
