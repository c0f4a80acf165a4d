/*
 * Provides an XPath extension function that returns the explicit member that a fact's context
 * gives for a named dimension. The definition class declares the signature to Saxon and hands out
 * a call object. The call reads the fact's contextRef and finds the xbrli:context child of the
 * dynamic context item whose id matches it. It then scans that context's xbrldi:explicitMember
 * descendants for one whose dimension attribute equals the given name. The member text is resolved
 * as a QName against that explicitMember element. Contexts are searched only among the children of
 * the context item, so that item must be the node holding them.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class FactExplicitDimensionValueXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "fact-explicit-dimension-value"); }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 1; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 2; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                XdmSequenceType[] types = new XdmSequenceType[2];
                types[0] = new XdmSequenceType(XdmNodeKind.Element, '?');
                // The dimension is passed as an xs:string and compared as plain text with the
                // dimension attribute, so the prefix must match as written: dim:Region matches
                // only dimension="dim:Region".
                types[1] = new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
                return types;
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), '?');
        }

        public override bool TrustResultType
        {
            get { return true; }
        }


        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new FactExplicitDimensionValueXfiCall();
        }
    }

    public class FactExplicitDimensionValueXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>?[] arguments, DynamicContext context)
        {
            string result = null;
            // Replaced by each explicitMember visited. When a match is found, it is the element
            // whose in-scope namespaces resolve the result QName.
            XdmNode nodeExplicitMember = new XdmNode();

            bool hasFact = arguments[0].MoveNext();
            // The second argument, when supplied, is read even when the fact is empty, so dimensionName is
            // computed before the fact is checked.
            string dimensionName = null;
            // With only one argument, dimensionName stays null, no dimension attribute can equal
            // it, and the call returns an empty sequence.
            if (arguments.Length > 1 && arguments[1].MoveNext())
                dimensionName = arguments[1].Current.ToString();

            if (hasFact)
            {
                IEnumerator attributes = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute);

                string contextRef = "";

                while (attributes.MoveNext())
                {

                    XdmNode attribute = (XdmNode)attributes.Current;
                    // Matching is on the local name only, and the first contextRef found is used.
                    if (attribute.NodeKind == System.Xml.XmlNodeType.Attribute && (attribute.NodeName.LocalName.Equals("contextRef")))
                    {
                        contextRef = attribute.StringValue;
                        break;
                    }
                }

                IEnumerator contextNodes = ((XdmNode)context.ContextItem).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "context"));

                IEnumerator explicitMember = null;

                // Stops at the first context whose id matches, so a later context with a duplicate
                // id is never examined.
                while (explicitMember == null && contextNodes.MoveNext())
                {
                    XdmNode contextNode = (XdmNode)contextNodes.Current;

                    IEnumerator contextNodeAttributes = contextNode.EnumerateAxis(XdmAxis.Attribute);

                    while (contextNodeAttributes.MoveNext())
                    {
                        XdmNode current = (XdmNode)contextNodeAttributes.Current;

                        if (current.NodeName.LocalName.Equals("id") && current.StringValue == contextRef)
                        {
                            // The descendant axis finds explicitMember elements at any depth under
                            // the context.
                            explicitMember = contextNode.EnumerateAxis(XdmAxis.Descendant, new QName("http://xbrl.org/2006/xbrldi", "explicitMember"));
                            break;
                        }

                    }

                }

                // Stops at the first member whose dimension matches, leaving nodeExplicitMember on
                // that element. The result is that element's string value.
                while (result == null && explicitMember != null && explicitMember.MoveNext())
                {
                    nodeExplicitMember = (XdmNode)explicitMember.Current;

					IEnumerator nodeExplicitMemberAttributes = nodeExplicitMember.EnumerateAxis(XdmAxis.Attribute);

					while (nodeExplicitMemberAttributes.MoveNext())
					{
						XdmNode nodeExplicitMemberAttribute = (XdmNode)nodeExplicitMemberAttributes.Current;
						if (nodeExplicitMemberAttribute.NodeName.LocalName.Equals("dimension") && nodeExplicitMemberAttribute.StringValue == dimensionName)
						{
							result = nodeExplicitMember.StringValue;
							break;
						}
					}
				}

                // Returns the member as a QName; when nothing matches, the result is empty.
                if (result == null)
                {
                    return EmptyEnumerator<XdmItem>.INSTANCE;
                }
                // Trim removes surrounding whitespace, so " ex:Member " becomes ex:Member. The
                // QName constructor then resolves the ex prefix through nodeExplicitMember's
                // namespaces.
                return ((XdmValue)new XdmAtomicValue(new QName(result.Trim(), nodeExplicitMember))).GetEnumerator();
			}

            // An empty first argument yields an empty sequence whatever the dimension.
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
