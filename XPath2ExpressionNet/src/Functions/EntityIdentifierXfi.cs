/*
 * Declares entity-identifier in the XBRL instance function namespace, taking one optional element
 * and returning one optional element. The lookup itself is done by the EntityIdentifierXfiCall
 * object that MakeFunctionCall returns.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class EntityIdentifierXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "entity-identifier"); }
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
            // An empty argument is allowed; the call object answers it with an empty sequence.
            get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// With this true, Saxon does not check the returned value against the declared type.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new EntityIdentifierXfiCall();
        }
    }
}
