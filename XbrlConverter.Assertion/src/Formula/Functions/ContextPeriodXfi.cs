/*
 * Implements xfi:context-period for Saxon. ContextPeriodXfi declares the function's name, one
 * optional element argument and an optional element result, and creates a ContextPeriodXfiCall to
 * evaluate it. Unlike the context-entity call, this call does not check the argument's own name.
 * It returns the first xbrli:period child of whatever element is passed, or an empty sequence when
 * there is no such child or the argument is empty.
 */
using System.Collections;
using Saxon.Api;


namespace XbrlConverter.Assertion.Formula.Functions
{
    public class ContextPeriodXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "context-period"); }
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
                return new XdmSequenceType[] {
                    new XdmSequenceType(XdmNodeKind.Element, '?')
                };
            }
        }
        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }
        /// <summary>
        /// Saxon takes the declared result type on trust, so Call must return at most one element.
        /// </summary>
        public override bool TrustResultType { get { return true; } }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextPeriodXfiCall();

        }
    }

    public class ContextPeriodXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode node = null;
            // An empty argument sequence gives an empty result rather than an error.
            if (arguments[0].MoveNext())
            {
                // Arguments[0] is the context and we just go to child element period
                XdmNode currentNode = (XdmNode)arguments[0].Current;
                XdmNode contextNode = (XdmNode)context.ContextItem;

                // Only the first child named period in the 2003 instance namespace is returned,
                // and other children are skipped.
                IEnumerator entities = currentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
                if (entities.MoveNext())
                {
                    node = (XdmNode)entities.Current;
                }

                if (node == null)
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                else return node.GetEnumerator();

            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }
    }
}
