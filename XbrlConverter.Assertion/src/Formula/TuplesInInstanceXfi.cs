/*
 * Registers and implements an XPath extension function that takes one element and returns its
 * direct child elements that have no contextRef attribute and whose names lie outside the XBRL
 * instance and linkbase namespaces. The definition declares one optional element argument and an
 * element-sequence result, and each call site gets a new TuplesInInstanceXfiCall. The namespace
 * filter leaves out structural children such as contexts, units and schema references, so only
 * elements without a context of their own remain.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Formula
{
    namespace Functions
    {
        public class TuplesInInstanceXfi : ExtensionFunctionDefinition
        {
            public override QName FunctionName
            {
                get { return new QName("http://www.xbrl.org/2008/function/instance", "tuples-in-instance"); }
            }

            public override int MinimumNumberOfArguments
            {
                get { return 1; }
            }

            public override int MaximumNumberOfArguments
            {
                get { return 1; }
            }

            public override XdmSequenceType[] ArgumentTypes
            {
                get
                {
                    XdmSequenceType[] types = new XdmSequenceType[1];
                    types[0] = new XdmSequenceType(XdmNodeKind.Element, '?');
                    return types;
                }
            }

            public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
            {
                return new XdmSequenceType(XdmNodeKind.Element, '*');
            }

            public override bool TrustResultType
            {
                get { return true; }
            }

            public override ExtensionFunctionCall MakeFunctionCall()
            {
                return new TuplesInInstanceXfiCall();
            }
        }

        public class TuplesInInstanceXfiCall : ExtensionFunctionCall
        {
            public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>?[] arguments, DynamicContext context)
            {
                // An empty argument gives an empty sequence. Otherwise only the first item is
                // read.
                if (arguments[0].MoveNext())
                {
                    IEnumerator items = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child);
                    List<XdmItem> itemsWithContext = new List<XdmItem>();

                    while (items.MoveNext())
                    {
                        XdmNode current = (XdmNode)items.Current;

                        // All four tests must hold. An xbrli:unit child fails the namespace test
                        // and a child with contextRef fails the attribute test, while a child in a
                        // taxonomy namespace without contextRef is kept.
                        if (current.NodeKind == System.Xml.XmlNodeType.Element 
                            && !current.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext()
                            && !current.NodeName.ToXmlQualifiedName().Namespace.Equals("http://www.xbrl.org/2003/instance")
                            && !current.NodeName.ToXmlQualifiedName().Namespace.Equals("http://www.xbrl.org/2003/linkbase"))
                        {
                            itemsWithContext.Add(current);
                        }
                    }

                    // Qualifying children are returned in document order.
                    return new XdmValue(itemsWithContext).GetEnumerator();
                }

                return EmptyEnumerator<XdmItem>.INSTANCE;

            }
        }
    }
}
