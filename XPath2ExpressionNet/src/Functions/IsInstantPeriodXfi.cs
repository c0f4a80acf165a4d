using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
	/// <summary>
	/// Declares is-instant-period as one optional element argument to an optional xs:boolean.
	/// </summary>
	public class IsInstantPeriodXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "is-instant-period");
			}
		}

		public override int MinimumNumberOfArguments {
			get {
				return 1;
			}
		}

		public override int MaximumNumberOfArguments {
			get {
				return 1;
			}
		}

		public override XdmSequenceType[] ArgumentTypes {
			get {
				return new XdmSequenceType[] {
					new XdmSequenceType (XdmNodeKind.Element, '?')
				};
			}
		}

		public override XdmSequenceType ResultType (XdmSequenceType[] ArgumentTypes) {
			return new XdmSequenceType (XdmAtomicType.BuiltInAtomicType (QName.XS_BOOLEAN), '?');
		}

		public override bool TrustResultType {
			get {
				return true;
			}
		}

		/// <summary>
		/// IsInstantPeriodXfiCall supplies the evaluation; it must accept the single period
		/// argument declared here.
		/// </summary>
		public override ExtensionFunctionCall MakeFunctionCall() {
			return new IsInstantPeriodXfiCall();
		}

	}
}
