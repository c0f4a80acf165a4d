/*
 * Declares the xfi:unit XPath extension function for Saxon, taking exactly one argument, an
 * optional element, and returning an optional element; each evaluation is handled by a new
 * UnitXfiCall.
 */
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    public class UnitXfi : ExtensionFunctionDefinition
    {

        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "unit"); }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 1; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 1; }
        }

        /// <summary>
        /// The '?' occurrence indicator allows the argument to be an empty sequence.
        /// </summary>
        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                return new XdmSequenceType[]{
                    new XdmSequenceType(XdmNodeKind.Element,'?')
                };
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmNodeKind.Element, '?');
        }

        /// <summary>
        /// Returning true tells Saxon to accept the call's result without checking it against the
        /// declared result type.
        /// </summary>
        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new UnitXfiCall();
        }

    }
}
