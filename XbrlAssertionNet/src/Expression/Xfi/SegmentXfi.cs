/*
 * Declares the XPath extension function xfi:segment in the XBRL instance function namespace for
 * Saxon. It has one single-node argument and a single-node declared result. Because
 * TrustResultType is true, Saxon does not check returned values against that type. Each
 * MakeFunctionCall creates a new SegmentXfiCall over the shared instance document.
 */
using Saxon.Api;

namespace XbrlAssertionNet.Expression.Xfi
{
    internal class SegmentXfi(Instance.InstanceDocument instanceDocument) : ExtensionFunctionDefinition
    {
        private readonly Instance.InstanceDocument instanceDocument = instanceDocument;

        public override QName FunctionName => new("xfi", "http://www.xbrl.org/2008/function/instance", "segment");

        public override int MinimumNumberOfArguments => 1;

        public override int MaximumNumberOfArguments => 1;

        public override XdmSequenceType[] ArgumentTypes => [new(XdmAnyNodeType.Instance, ' ')];

        public override bool TrustResultType => true;

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new SegmentXfiCall(instanceDocument);
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
        }
    }
}
