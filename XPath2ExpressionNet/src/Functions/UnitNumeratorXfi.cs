using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
    /// <summary>
    /// Declares xfi:unit-numerator. It takes exactly one argument, an element or the empty
    /// sequence, and returns at most one element.
    /// </summary>
    public class UnitNumeratorXfi : ExtensionFunctionDefinition
    {

        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "unit-numerator"); }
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
        /// Saxon skips checking returned items against ResultType, so UnitNumeratorXfiCall must
        /// honour it.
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
            return new UnitNumeratorXfiCall();
        }

    }
}
