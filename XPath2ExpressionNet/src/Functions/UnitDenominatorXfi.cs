/*
 * Defines the XPath extension function unit-denominator for Saxon. Call takes a unit element. If
 * the unit has a direct measure child, it is simple and the result is the empty sequence.
 * Otherwise the code walks divide, then unitDenominator, then measure children and returns a
 * single measure element, matching the '?' element result type.
 */
using Saxon.Api;
using System.Collections;

namespace XPath2ExpressionNet.Functions
{
	public class UnitDenominatorXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "unit-denominator");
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
			return new XdmSequenceType (XdmNodeKind.Element, '?');
		}

		public override bool TrustResultType {
			get {
				return true;
			}
		}

		public override ExtensionFunctionCall MakeFunctionCall() {
			return new UnitDenominatorXfiCall ();
		}

	}

	public class UnitDenominatorXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			Saxon.Api.XdmNode node = null;
			IEnumerator ie = arguments[0];

			if (ie.MoveNext()) {
				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;

				IEnumerator ienum;
				XdmNode divideNode;

				// A simple unit (measure children only) has no denominator.
				ienum = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
				// This loop works as an if: it returns on the first measure child without
				// examining it.
				while (ienum.MoveNext()) {
					return EmptyEnumerator.INSTANCE;
				}

				//divide mode
				ienum = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
				divideNode = new XdmNode();
				while (ienum.MoveNext()) {
					divideNode = (XdmNode)ienum.Current;
					IEnumerator ienum0 = divideNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitDenominator"));
					while (ienum0.MoveNext()) {
						ienum = ((XdmNode)ienum0.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
						// node is overwritten on each pass, so the last measure wins. For a
						// denominator containing measures a and b, the result is b.
						while (ienum.MoveNext()) {
							node = (XdmNode)ienum.Current;
						}
					}
				}

				// Node is still null when there is no divide child or the denominator holds no
				// measure.
				if (node == null) {
					return EmptyEnumerator.INSTANCE;
				}
				return (IXdmEnumerator)node.GetEnumerator();
			}

			return EmptyEnumerator.INSTANCE;
		}
	}
}
