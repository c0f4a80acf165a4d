using Saxon.Api;

namespace XbrlAssertionNet.Expression.Xfi
{
	/// <summary>
	/// Definition of xfi:decimals: takes one node and returns the decimals value, either an integer
	/// or the string INF.
	/// </summary>
	internal class DecimalsXfi : ExtensionFunctionDefinition
	{
		public DecimalsXfi()
		{
		}

		public override ExtensionFunctionCall MakeFunctionCall()
		{
			return new DecimalsXfiCall();
		}

		public override QName FunctionName
		{
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "decimals"); }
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
		/// Declared as any item zero or more times, which covers the atomic values the call yields; Saxon
		/// does not check this because TrustResultType is true.
		/// </summary>
		public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
		{
			return new XdmSequenceType(XdmAnyItemType.Instance, '*');
		}
	}
}
