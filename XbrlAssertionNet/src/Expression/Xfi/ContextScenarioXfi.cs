/*
 * Registers xfi:context-scenario with Saxon; the instance document given to the constructor is
 * passed to each ContextScenarioXfiCall so it can resolve a fact's context.
 */
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextScenarioXfi : ExtensionFunctionDefinition
	{
		private readonly InstanceDocument instanceDocument;
		public ContextScenarioXfi(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			return new ContextScenarioXfiCall(instanceDocument);
		}

		public override QName FunctionName
		{
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "context-scenario"); }
		}
		public override XdmSequenceType[] ArgumentTypes
		{
			// The signature takes exactly one node of any kind and declares the same as its
			// result; with TrustResultType true, Saxon does not check what the call actually
			// returns against ResultType.
			get { return new XdmSequenceType[] { new XdmSequenceType(XdmAnyNodeType.Instance, ' ') }; }
		}
		public override int MinimumNumberOfArguments
		{
			get { return 1; }
		}
		public override int MaximumNumberOfArguments
		{
			get { return 1; }
		}
		public override bool TrustResultType
		{
			get { return true; }
		}
		public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
		{
			return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
		}
	}
}
