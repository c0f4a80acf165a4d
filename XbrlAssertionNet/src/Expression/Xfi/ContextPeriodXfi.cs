/*
 * Registers xfi:context-period with Saxon and gives every call object from MakeFunctionCall the
 * instance document held here, so the call can map a fact's contextRef to its context.
 */
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextPeriodXfi : ExtensionFunctionDefinition
	{
		private readonly InstanceDocument instanceDocument;
		public ContextPeriodXfi(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			return new ContextPeriodXfiCall(instanceDocument);
		}

		public override QName FunctionName
		{
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "context-period"); }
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
		/// <summary>
		/// The result is declared as exactly one node; because TrustResultType is true, Saxon
		/// accepts the call's output without checking it against this type.
		/// </summary>
		public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
		{
			return new XdmSequenceType(XdmAnyNodeType.Instance, ' ');
		}
	}
}
