/*
 * Registers xfi:context-entity with Saxon. The definition holds the instance document and passes
 * it to each call object it creates, and Saxon invokes that call object with a single node
 * argument.
 */
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextEntityXfi : ExtensionFunctionDefinition
	{
		private readonly InstanceDocument instanceDocument;
		public ContextEntityXfi(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			// The call object comes from the ru.xbrl.xbrlcore.xbrlassertion.expression.xfi
			// namespace and receives the same instance document this definition was built with.
			return new ru.xbrl.xbrlcore.xbrlassertion.expression.xfi.ContextEntityXfiCall(instanceDocument);
		}

		public override QName FunctionName
		{
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "context-entity"); }
		}
		public override XdmSequenceType[] ArgumentTypes
		{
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
