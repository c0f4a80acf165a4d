using System.Collections;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
	public class IsDurationPeriodXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "is-duration-period");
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

		public override ExtensionFunctionCall MakeFunctionCall() {
			return new IsDurationPeriodXfiCall ();
		}

	}

	/// <summary>
	/// Treats both start-end and forever periods as durations, so is-forever-period implies true
	/// here.
	/// </summary>
	public class IsDurationPeriodXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			bool isDurationPeriodXfi = false;
			IEnumerator ie = arguments[0];

			// Without an argument the result is an empty sequence.
			if (ie.MoveNext()) {
				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;

				IEnumerator startDate = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate")); 
				IEnumerator endDate = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate")); 
				IEnumerator forever = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever")); 

				// forever is only probed when the start-end test fails; a period with startDate
				// but no endDate and no forever is not a duration.
				if ((startDate.MoveNext () && endDate.MoveNext ()) || forever.MoveNext()) {
					// Date values are not checked, so an endDate before its startDate still counts
					// as a duration.
					isDurationPeriodXfi = true;
				}

				XdmAtomicValue isDurationPeriodXfiAtom = new XdmAtomicValue (isDurationPeriodXfi);
				return (IXdmEnumerator) isDurationPeriodXfiAtom.GetEnumerator ();
			}

			return EmptyEnumerator.INSTANCE;
		}

	}
}
