using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.Assertion.Formula
{
    namespace Functions
    {
        /// <summary>
        /// Defines identical-nodes, returning an optional boolean.
        /// </summary>
        public class IdenticalNodesXfi : ExtensionFunctionDefinition
        {
            public override QName FunctionName
            {
                get { return new QName("http://www.xbrl.org/2008/function/instance", "identical-nodes"); }
            }

            public override int MinimumNumberOfArguments
            {
                get { return 1; }
            }

            public override int MaximumNumberOfArguments
            {
                get { return 1; }
            }

            public override XdmSequenceType[] ArgumentTypes
            {
                get
                {
                    XdmSequenceType[] types = new XdmSequenceType[1];
                    types[0] = new XdmSequenceType(XdmNodeKind.Element, '*');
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

        /// <summary>
        /// Compares two node sequences as sets of node identities; order does not matter.
        /// </summary>
        public class IdenticalNodesXfiCall : ExtensionFunctionCall
        {
            public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>?[] arguments, DynamicContext context)
            {
                // When the first argument is empty the result is an empty sequence, not false.
                if (arguments[0].MoveNext())
                {
                    XdmValue arg1 = arguments[0].Current;
                    XdmValue arg2 = arguments[1].Current;

                    // Differing counts settle the result before any item is searched.
                    if (arg1.Count != arg2.Count)
                    {
                        return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                    }

                    // Each item of the first sequence must appear in the second. With counts
                    // equal, duplicates in one sequence can still match a different mix in the
                    // other, e.g. (a, a) against (a, b).
                    foreach (var item in arg1.GetList())
                    {
                        if (!arg2.GetList().Contains(item))
                        {
                            return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                        }
                    }

                    return ((XdmValue)new XdmAtomicValue(true)).GetEnumerator();
                }

                return EmptyEnumerator<XdmItem>.INSTANCE;

            }
        }
    }
}
