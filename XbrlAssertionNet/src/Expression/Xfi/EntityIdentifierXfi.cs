/*
 * Registers xfi:entity-identifier with Saxon and passes the instance document to each
 * EntityIdentifierXfiCall; the call itself works from the children of the node argument.
 */
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class EntityIdentifierXfi : ExtensionFunctionDefinition
	{
		private readonly InstanceDocument instanceDocument;
		public EntityIdentifierXfi(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			return new EntityIdentifierXfiCall(instanceDocument);
		}

		public override QName FunctionName
		{
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "entity-identifier"); }
		}
		public override XdmSequenceType[] ArgumentTypes
		{
			// The function takes one argument of any node kind exactly once, with arity fixed at
			// 1. The declared result is likewise one node, which Saxon does not verify since
			// TrustResultType is true.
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
