/*
 * Registers xfi:context with Saxon and passes the instance document to each ContextXfiCall, which
 * maps a fact to the element of its context.
 */
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextXfi : ExtensionFunctionDefinition
	{
		private readonly InstanceDocument instanceDocument;
		public ContextXfi(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			return new ContextXfiCall(instanceDocument);
		}

		public override QName FunctionName
		{
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "context"); }
		}
		public override XdmSequenceType[] ArgumentTypes
		{
			// Unlike the other context functions, both the argument and the result are an optional
			// element ('?'), so an empty argument and an empty result fit the declared types.
			get { return new XdmSequenceType[] { new XdmSequenceType(XdmNodeKind.Element, '?') }; }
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
			return new XdmSequenceType(XdmNodeKind.Element, '?');
		}
	}
}
