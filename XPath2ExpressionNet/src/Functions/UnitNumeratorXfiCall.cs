using System.Collections;
using Saxon.Api;

namespace XPath2ExpressionNet.Functions
{
	/// <summary>
	/// Evaluates the numerator of an xbrli:unit element passed as the single argument; an empty
	/// argument yields an empty sequence.
	/// </summary>
	public class UnitNumeratorXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			Saxon.Api.XdmNode node = null;
			IEnumerator ie = arguments[0];

			if (ie.MoveNext()) {
				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;

				IEnumerator ienum;
				XdmNode divideNode;

				// A unit with a direct measure child has no divide, so the first measure is
				// returned at once and later measures are ignored.
				ienum = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
				while (ienum.MoveNext()) {
					node = (XdmNode)ienum.Current;
					return (IXdmEnumerator)node.GetEnumerator();
				}

				//divide mode
				ienum = argumentNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
				divideNode = new XdmNode();
				while (ienum.MoveNext()) {
					divideNode = (XdmNode)ienum.Current;
					IEnumerator ienum0 = divideNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitNumerator"));
					while (ienum0.MoveNext()) {
						// Reuses ienum for the inner measure scan; after this the outer divide
						// loop advances that inner enumerator, so only the first divide is
						// visited.
						ienum = ((XdmNode)ienum0.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
						while (ienum.MoveNext()) {
							// Keeps overwriting, so the last numerator measure wins, e.g. measures
							// A then B return B.
							node = (XdmNode)ienum.Current;
						}
					}
				}

				if (node == null) {
					return EmptyEnumerator.INSTANCE;
				}
				return (IXdmEnumerator)node.GetEnumerator();
			}

			return EmptyEnumerator.INSTANCE;
		}
	}
}
