/*
 * Defines the XPath extension function context-period for Saxon, in the XBRL 2008 instance
 * function namespace. The definition declares one optional element argument and an optional
 * element result, and MakeFunctionCall supplies the call object. Call takes the first item of the
 * argument and returns its first direct xbrli:period child, or the empty sequence if there is
 * none.
 */
using Saxon.Api;
using System.Collections;

namespace XPath2ExpressionNet.Functions
{
	public class ContextPeriodXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "context-period");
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

		/// <summary>
		/// Returning true tells Saxon not to check the returned value against ResultType, so Call
		/// must return at most one element.
		/// </summary>
		public override bool TrustResultType {
			get {
				return true;
			}
		}

		public override ExtensionFunctionCall MakeFunctionCall() {
			return new ContextPeriodXfiCall ();
		}
	}

	public class ContextPeriodXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			Saxon.Api.XdmNode node = null;
			IEnumerator ie = arguments[0];

			// The argument is declared with '?', so an empty sequence may arrive; MoveNext is then
			// false and the function returns the empty sequence.
			if (ie.MoveNext()) {
				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;

				XdmNode contextItem = (XdmNode)context.ContextItem;

				IEnumerator ienum;

				ienum = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
				// The loop breaks after the first match, so a context with several period children
				// yields only the first.
				while (ienum.MoveNext()) {
					node = (XdmNode)ienum.Current;
					break;
				}

				// If the context has no period, the result is the empty sequence.
				if (node == null) {
					return EmptyEnumerator.INSTANCE;
				}
				return (IXdmEnumerator)node.GetEnumerator();
			}

			return EmptyEnumerator.INSTANCE;
		}

	}
}
