/*
 * Declares entity in the XBRL instance function namespace, with one optional element in and one
 * optional element out. Saxon binds calls by this name and arity and runs them through the
 * EntityXfiCall from MakeFunctionCall.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class EntityXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "entity"); }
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
            // An empty argument is allowed; EntityXfiCall answers it with an empty sequence.
            get { return new XdmSequenceType[]{new XdmSequenceType(XdmNodeKind.Element, '?')}; }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// Saxon does not check the result, so EntityXfiCall must return no more than one element.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new EntityXfiCall();
        }
    }
}
