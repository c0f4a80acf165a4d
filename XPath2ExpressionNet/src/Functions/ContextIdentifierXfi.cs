/*
 * Declares context-identifier in the XBRL instance function namespace, with one optional element
 * in and one optional element out. Saxon runs calls through the ContextIdentifierXfiCall returned
 * by MakeFunctionCall.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class ContextIdentifierXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "context-identifier"); }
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
            // The argument may be empty; the call object answers that with an empty sequence.
            get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// Saxon skips checking the result against ResultType, so the call object must return no
        /// more than one element.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextIdentifierXfiCall();
        }
    }
}
