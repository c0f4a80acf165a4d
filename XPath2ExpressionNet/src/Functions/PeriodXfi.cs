/*
 * Defines the XPath extension function period for Saxon. Given an element that refers to a
 * context, Call first reads the element's contextRef attribute. It then scans the xbrli:context
 * children of the dynamic context item for one whose id matches. It returns that context's first
 * xbrli:period child, or the empty sequence. The context item must therefore be a node whose
 * children are the contexts, such as the instance root.
 */
using System;
using System.Collections;
using Saxon.Api;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
	public class PeriodXfi : ExtensionFunctionDefinition {

		public override QName FunctionName {
			get {
				return new QName("http://www.xbrl.org/2008/function/instance", "period");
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
			return new PeriodXfiCall ();
		}

	}

	public class PeriodXfiCall : ExtensionFunctionCall {

		public override Saxon.Api.IXdmEnumerator Call(Saxon.Api.IXdmEnumerator[] arguments, Saxon.Api.DynamicContext context) {

			Saxon.Api.XdmNode node = null;
			IEnumerator ie = arguments[0];
			if (ie.MoveNext()) {

				Saxon.Api.XdmNode argumentNode = (XdmNode)ie.Current;

				IEnumerator ienum;

				//First, find id for contextRef attribute value
				ienum = argumentNode.EnumerateAxis(XdmAxis.Attribute);

				string id = "";

				while (ienum.MoveNext()) {

					XdmNode attrNode = (XdmNode)ienum.Current;

					if (attrNode.NodeKind == XmlNodeType.Attribute) {

						String LocalName = attrNode.NodeName.LocalName;

						// The attribute is matched by local name only, so a contextRef attribute
						// in any namespace counts, and the first one found is used.
						if (LocalName.Equals("contextRef")) {

							id = attrNode.StringValue;

							break;
						}
					}
				}

				// The cast throws if the context item is not a node.
				XdmNode cinode = (XdmNode)context.ContextItem;

				//Find contexts matching id.
				ienum = cinode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));

				// A match breaks only out of the attribute loop, so later contexts are still
				// scanned. With two contexts both having id c1 and a period, node ends up holding
				// the second one's period.
				while (ienum.MoveNext()) {

					XdmNode contextNode = (XdmNode)ienum.Current;

					IEnumerator ienum0 = contextNode.EnumerateAxis(XdmAxis.Attribute);

					while (ienum0.MoveNext()) {

						XdmNode attrNode = (XdmNode)ienum0.Current;
						String LocalName = attrNode.NodeName.LocalName;

						if (LocalName.Equals("id")) {

							if (attrNode.StringValue == id) {
								//We found the appropriate context

								IEnumerator ienum1 = contextNode.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "period"));
								// Only the first period child of the matching context is taken.
								while (ienum1.MoveNext()) {
									node = (XdmNode)ienum1.Current;
									break;
								}
								break;
							}
						}
					}

				}

				// With no matching context, node is still null and the result is empty.
				if (node == null) {
					return EmptyEnumerator.INSTANCE;
				}
				return (IXdmEnumerator)node.GetEnumerator();
			}

			return EmptyEnumerator.INSTANCE;
		}
	}


}
