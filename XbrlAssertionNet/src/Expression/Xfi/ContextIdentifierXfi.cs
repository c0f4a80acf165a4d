/*
 * Registers xfi:context-identifier with Saxon. Each call object built by MakeFunctionCall shares
 * the instance document passed to the constructor, which the call uses to look up a fact's
 * context.
 */
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextIdentifierXfi : ExtensionFunctionDefinition
	{
		private readonly InstanceDocument instanceDocument;
		public ContextIdentifierXfi(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			return new ContextIdentifierXfiCall(instanceDocument);
		}

		public override QName FunctionName
		{
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "context-identifier"); }
		}
		public override XdmSequenceType[] ArgumentTypes
		{
			// The function takes one argument of any node kind, occurring exactly once (the space
			// occurrence indicator), so the minimum and maximum arity are both 1.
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
