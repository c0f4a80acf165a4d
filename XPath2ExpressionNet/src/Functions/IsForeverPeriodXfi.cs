/*
 * Defines the XPath extension function is-forever-period for Saxon. Call returns xs:boolean true
 * when the argument element has a direct xbrli:forever child and false when it does not. An empty
 * argument gives the empty sequence.
 */
using System.Collections;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
	public class IsForeverPeriodXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "is-forever-period");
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
			return new IsForeverPeriodXfiCall();
		}

	}

	public class IsForeverPeriodXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			bool isEndPeriodXfi = false;
			IEnumerator ie = arguments[0];

			if (ie.MoveNext()) {
				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;

				// Only direct children are checked, so a forever element nested deeper is not
				// found.
				IEnumerator forever = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "forever")); 

				if (forever.MoveNext ()) {
					isEndPeriodXfi = true;
				}

				// Whenever an argument is present, the result is exactly one boolean, false
				// included.
				XdmAtomicValue isEndPeriodXfiAtom = new XdmAtomicValue (isEndPeriodXfi);
				return (IXdmEnumerator) isEndPeriodXfiAtom.GetEnumerator ();
			}

			// An empty argument yields the empty sequence rather than false, which the '?' result
			// type allows.
			return EmptyEnumerator.INSTANCE;
		}

	}
}
