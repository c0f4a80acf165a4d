/*
 * Declares identifier-value in the XBRL instance function namespace. It takes one optional element
 * and, unlike the node-returning functions here, gives back an optional xs:string. Calls are run
 * by the IdentifierValueXfiCall object from MakeFunctionCall.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class IdentifierValueXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "identifier-value"); }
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
            get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            // The result is an atomic xs:string, not a node; '?' allows an empty sequence for an
            // empty argument.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }

        public override bool TrustResultType
        {
            // Saxon relies on the call object to actually produce an xs:string or nothing.
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierValueXfiCall();
        }
    }
}
