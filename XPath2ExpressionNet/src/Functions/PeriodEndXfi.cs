using Saxon.Api;


namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:period-end, taking one optional period element and returning at most one item.
    /// The call itself is made by PeriodEndXfiCall.
    /// </summary>
    public class PeriodEndXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "period-end"); }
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
        /// Saxon trusts the declared result type without checking it, so the call must return at
        /// most one item.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new PeriodEndXfiCall();
        }
    }
}
