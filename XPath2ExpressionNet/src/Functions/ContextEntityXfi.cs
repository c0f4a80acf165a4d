/*
 * Declares to Saxon the extension function context-entity in the XBRL instance function namespace.
 * It takes one optional element and returns one optional element. Saxon reads the name, arity and
 * types to bind a call, then uses MakeFunctionCall to get the object that runs it.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:context-entity, which takes an xbrli:context element and returns its entity
    /// element.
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
            // The '?' occurrence indicator lets the argument be either an empty sequence or a
            // single element.
            get { return new XdmSequenceType[]{new XdmSequenceType(XdmNodeKind.Element, '?')}; }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// True tells Saxon to accept the call's result without checking it against ResultType, so
        /// the call object must itself keep to at most one element.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        /// <summary>
        /// A new call object is returned each time Saxon asks for one.
        /// </summary>
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ContextEntityXfiCall();
        }
    }
}
