using System.Collections;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
	public class IsStartEndPeriodXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "is-start-end-period");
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
			return new IsStartEndPeriodXfiCall ();
		}

	}

	/// <summary>
	/// Expects a period element; true only when it has both a startDate and an endDate child.
	/// </summary>
	public class IsStartEndPeriodXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			bool isStartEndPeriodXfi = false;
			IEnumerator ie = arguments[0];

			// An empty argument gives an empty sequence, not false.
			if (ie.MoveNext()) {
				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;

				IEnumerator startDate = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "startDate")); 
				IEnumerator endDate = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "endDate")); 

				// Short-circuit means endDate is checked only when a startDate exists; a lone
				// startDate or lone endDate yields false.
				if (startDate.MoveNext () && endDate.MoveNext ()) {
					// Presence is all that is tested; the date values and their order are not
					// examined.
					isStartEndPeriodXfi = true;
				}

				XdmAtomicValue isStartEndPeriodXfiAtom = new XdmAtomicValue (isStartEndPeriodXfi);
				return (IXdmEnumerator) isStartEndPeriodXfiAtom.GetEnumerator ();
			}

			return EmptyEnumerator.INSTANCE;
		}

	}
}
