/*
 * Implements an XPath extension function that tests whether two sequences of elements hold the
 * same items and returns one boolean. The definition declares two element sequences and an
 * optional boolean result. The call collects both sequences into lists and returns false if their
 * lengths differ. It then checks that each item of one list is contained in the other, in both
 * directions. Order is ignored, so (a, b) and (b, a) give true. An empty first argument yields an
 * empty sequence instead of a boolean.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Assertion.Formula
{
    namespace Functions
    {
        public class IdenticalNodesXfi : ExtensionFunctionDefinition
        {
            public override QName FunctionName
            {
                get { return new QName("http://www.xbrl.org/2008/function/instance", "identical-nodes"); }
            }

            public override int MinimumNumberOfArguments
            {
                get { return 2; }
            }

            public override int MaximumNumberOfArguments
            {
                get { return 2; }
            }

            public override XdmSequenceType[] ArgumentTypes
            {
                get
                {
                    XdmSequenceType[] types = new XdmSequenceType[2];
                    types[0] = new XdmSequenceType(XdmNodeKind.Element, '*');
                    types[1] = new XdmSequenceType(XdmNodeKind.Element, '*');
                    return types;
                }
            }

            public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
            {
                return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
            }

            public override bool TrustResultType
            {
                get { return true; }
            }

            public override ExtensionFunctionCall MakeFunctionCall()
            {
                return new IdenticalNodesXfiCall();
            }
        }

        public class IdenticalNodesXfiCall : ExtensionFunctionCall
        {
            public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>?[] arguments, DynamicContext context)
            {
                if (arguments[0].MoveNext())
                {
                    List<XdmItem> arg1 = new List<XdmItem>();
                    // The do-while keeps the item already fetched by the test above, then reads
                    // the rest.
                    do
                    {
                        arg1.Add(arguments[0].Current);
                    }
                    while (arguments[0].MoveNext());
                    List<XdmItem> arg2 = new List<XdmItem>();
                    // The second argument is read only when the first is not empty.
                    while (arguments[1].MoveNext())
                    {
                        arg2.Add(arguments[1].Current);
                    }

                    // For example, (a, b) against (a) is false here without any membership test.
                    if (arg1.Count != arg2.Count)
                    {
                        return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                    }

                    // Each item of either sequence must appear in the other, so duplicates in
                    // one sequence cannot match a different mix in the other.
                    foreach (var item in arg1)
                    {
                        // List.Contains relies on the items' Equals method. Membership is only
                        // tested, never counted.
                        if (!arg2.Contains(item))
                        {
                            return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                        }
                    }
                    foreach (var item in arg2)
                    {
                        if (!arg1.Contains(item))
                        {
                            return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                        }
                    }

                    return ((XdmValue)new XdmAtomicValue(true)).GetEnumerator();
                }

                // An empty first argument ends here without reading the second.
                return EmptyEnumerator<XdmItem>.INSTANCE;

            }
        }
    }
}
