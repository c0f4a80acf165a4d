/*
 * Declares the XPath extension function xfi:unit in the XBRL instance function namespace for
 * Saxon. It has one single-node argument and a single-node declared result, and TrustResultType
 * makes Saxon skip checking results against that type. Each MakeFunctionCall builds a UnitXfiCall
 * from the ru.xbrl.xbrlcore.xbrlassertion.expression.xfi namespace, sharing this instance
 * document.
 */
using Saxon.Api;

namespace XbrlAssertionNet.Expression.Xfi
{
    internal class UnitXfi(Instance.InstanceDocument instanceDocument) : ExtensionFunctionDefinition
    {
        private readonly Instance.InstanceDocument instanceDocument = instanceDocument;

        public override QName FunctionName => new("xfi", "http://www.xbrl.org/2008/function/instance", "unit");

        public override int MinimumNumberOfArguments => 1;

        public override int MaximumNumberOfArguments => 1;

        public override XdmSequenceType[] ArgumentTypes => [new XdmSequenceType(XdmAnyNodeType.Instance, ' ')];

        public override bool TrustResultType => true;

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ru.xbrl.xbrlcore.xbrlassertion.expression.xfi.UnitXfiCall(instanceDocument);
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
        }

    }
}
