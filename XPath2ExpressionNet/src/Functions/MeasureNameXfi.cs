using System.Collections;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
	public class MeasureNameXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "measure-name");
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
			return new XdmSequenceType (XdmAtomicType.BuiltInAtomicType (QName.XS_QNAME), '?');
		}

		public override bool TrustResultType {
			get {
				return true;
			}
		}

		public override ExtensionFunctionCall MakeFunctionCall() {
			return new MeasureNameXfiCall ();
		}

	}

	/// <summary>
	/// Returns the argument's string value as a QName, e.g. a measure element containing
	/// "iso4217:USD" yields that name with the namespace its prefix is bound to.
	/// </summary>
	public class MeasureNameXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			string measureName = null;
			IEnumerator ie = arguments[0];

			// An absent argument returns the empty sequence rather than an empty string.
			if (ie.MoveNext()) {
				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;
				measureName = argumentNode.StringValue.Trim();
				// The prefix is resolved against the namespaces in scope on the measure element.
				string prefix = measureName.Contains(':') ? measureName.Substring(0, measureName.IndexOf(':')) : "";
				IEnumerator namespaces = argumentNode.EnumerateAxis(XdmAxis.Namespace, new QName(prefix));
				string uri = namespaces.MoveNext() ? ((XdmNode)namespaces.Current).StringValue : "";
				XdmAtomicValue xav = new XdmAtomicValue(new QName(prefix, uri, measureName.Substring(measureName.IndexOf(':') + 1)));
				return (IXdmEnumerator)xav.GetEnumerator();
			}

			return EmptyEnumerator.INSTANCE;
		}
	}
}
