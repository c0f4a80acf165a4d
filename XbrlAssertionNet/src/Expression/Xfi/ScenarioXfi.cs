/*
 * Declares the XPath extension function xfi:scenario in the XBRL instance function namespace for
 * Saxon. It takes exactly one argument, declared as a single node, and declares a single node as
 * its result. TrustResultType tells Saxon not to check returned values against that declared type.
 * Each MakeFunctionCall creates a new ScenarioXfiCall that shares this instance document.
 */
using Saxon.Api;

namespace XbrlAssertionNet.Expression.Xfi
{
    internal class ScenarioXfi(Instance.InstanceDocument instanceDocument) : ExtensionFunctionDefinition
    {
        private readonly Instance.InstanceDocument instanceDocument = instanceDocument;
        
        public override QName FunctionName => new("xfi", "http://www.xbrl.org/2008/function/instance", "scenario");
        
        public override int MinimumNumberOfArguments => 1;
        
        public override int MaximumNumberOfArguments => 1;
        
        public override XdmSequenceType[] ArgumentTypes => [new XdmSequenceType(XdmAnyNodeType.Instance, ' ')];

        public override bool TrustResultType => true;
        
        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ScenarioXfiCall(instanceDocument);
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
        }
        
    }
}
