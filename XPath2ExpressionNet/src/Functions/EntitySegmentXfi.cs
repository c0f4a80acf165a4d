/*
 * Declares entity-segment in the XBRL instance function namespace, with one optional element
 * argument and one optional element result. Saxon binds calls by this name and arity and runs them
 * through the EntitySegmentXfiCall created by MakeFunctionCall.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class EntitySegmentXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "entity-segment"); }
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
            // '?' admits an empty sequence as well as one element.
            get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// Saxon trusts the call object's output, so the call object must keep to the declared
        /// type.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            // A fresh call object is created each time Saxon requests one.
            return new EntitySegmentXfiCall();
        }
    }
}
