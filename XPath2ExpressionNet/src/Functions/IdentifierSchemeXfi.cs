/*
 * Registers xfi:identifier-scheme with Saxon: one optional element argument goes in, at most one
 * xs:string comes out, and each call is carried out by a new IdentifierSchemeXfiCall.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class IdentifierSchemeXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "identifier-scheme"); }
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
            // The result is an atomic string, not a node, unlike the other entity functions.
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }

        public override bool TrustResultType
        {
            // Saxon then skips checking returned items against ResultType, so
            // IdentifierSchemeXfiCall must return one string or nothing.
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new IdentifierSchemeXfiCall();
        }
    }
}
