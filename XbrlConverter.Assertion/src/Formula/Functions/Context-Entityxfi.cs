/*
 * Implements the xfi:context-entity XPath extension function for Saxon. ContextEntityXfi declares
 * the function's name, one optional element argument and an optional element result, and hands
 * Saxon a ContextEntityXfiCall to run it. The call first checks that the argument is itself an
 * xbrli:context element. If it is, the call returns that element's first xbrli:entity child. Any
 * other argument, a context with no entity, or an empty argument yields an empty sequence, and no
 * state is kept between calls.
 */
using System.Collections;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions
{
    /// <summary>
    /// Registers xfi:context-entity, which takes a context element as the argument and goes to
    /// that context's entity.
    /// </summary>
    public class ContextEntityXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "context-entity"); }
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
                // The '?' occurrence allows zero or one element, so Call has to handle an empty
                // argument iterator.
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
        /// Saxon does not check the returned items against ResultType, so Call itself must return
        /// at most one element.
        /// </summary>
        public override bool TrustResultType { get { return true; } }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            // Each request from Saxon gets a new call object that holds no state.
            return new ContextEntityXfiCall();

        }
    }

    public class ContextEntityXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            XdmNode node = null;
            if (arguments[0].MoveNext())
            {
                // Take Arguments[0] itself as the context element and from there go to its child element entity
                IEnumerator contexts = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Self, new QName("http://www.xbrl.org/2003/instance", "context"));
                // Only an argument that is a context element is examined.
                if (contexts.MoveNext())
                {
                    // Only the first xbrli:entity child is taken, and any later ones are ignored.
                    IEnumerator entities = ((XdmNode)contexts.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "entity"));
                    if (entities.MoveNext())
                    {
                        node = (XdmNode)entities.Current;
                    }
                }

                // A node is itself a one-item value, so its enumerator yields exactly that node.
                if (node == null)
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                else return node.GetEnumerator();

            }
            else return EmptyEnumerator<XdmItem>.INSTANCE;

        }
    }
}
