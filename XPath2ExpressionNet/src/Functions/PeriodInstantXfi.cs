using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:period-instant, taking one optional period element and returning at most one
    /// item. The call itself is made by PeriodInstantXfiCall.
    /// </summary>
    public class PeriodInstantXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "period-instant"); }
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
            return new XdmSequenceType(XdmAnyItemType.Instance, '?');
        }

        /// <summary>
        /// Result checking is turned off, so PeriodInstantXfiCall must keep to the declared
        /// cardinality.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new PeriodInstantXfiCall();
        }
    }
}
