using Saxon.Api;


namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:period-start, taking one optional element (a period) and returning at most one
    /// item. The call itself is made by PeriodStartXfiCall.
    /// </summary>
    public class PeriodStartXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "period-start"); }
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
            // The '?' lets callers pass an empty sequence, which the call answers with an empty
            // result.
            get { return new XdmSequenceType[]{new XdmSequenceType(XdmNodeKind.Element, '?')}; }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyItemType.Instance, '?');
        }

        /// <summary>
        /// Saxon skips checking the returned items against ResultType, so the call must keep to at
        /// most one item.
        /// </summary>
        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new PeriodStartXfiCall();
        }
    }
}
