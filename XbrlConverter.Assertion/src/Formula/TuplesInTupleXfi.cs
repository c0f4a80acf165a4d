/*
 * Registers and implements an XPath extension function that takes at most one element and returns
 * its direct child elements without a contextRef attribute, in document order. The definition
 * declares one optional element argument and an element-sequence result, and hands each call site
 * a new TuplesInTupleXfiCall. Unlike tuples-in-instance, it applies no namespace filter, so every
 * child element without a context is returned.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Formula
{
    namespace Functions
    {
        public class TuplesInTupleXfi : ExtensionFunctionDefinition
        {
            public override QName FunctionName
            {
                get { return new QName("http://www.xbrl.org/2008/function/instance", "tuples-in-tuple"); }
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
                return new TuplesInTupleXfiCall();
            }
        }

        /// <summary>
        /// Returns every direct child element that lacks a contextRef attribute.
        /// </summary>
        public class TuplesInTupleXfiCall : ExtensionFunctionCall
        {
            public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>?[] arguments, DynamicContext context)
            {
                // An empty argument yields an empty sequence. Otherwise only the first item is
                // read, and the cast relies on it being a node.
                if (arguments[0].MoveNext())
                {
                    XdmNode arg1 = (XdmNode)arguments[0].Current;
                    IEnumerator items = arg1.EnumerateAxis(XdmAxis.Child);

                    List<XdmItem> itemsWithContext = new List<XdmItem>();

                    while (items.MoveNext())
                    {
                        XdmNode current = (XdmNode)items.Current;

                        // Non-element children such as text and comments are skipped, and elements
                        // below the direct children are not examined.
                        if (current.NodeKind == System.Xml.XmlNodeType.Element && !current.EnumerateAxis(XdmAxis.Attribute, new QName("", "contextRef")).MoveNext())
                        {
                            itemsWithContext.Add(current);
                        }
                    }

                    // An element with no qualifying children yields an empty sequence.
                    return new XdmValue(itemsWithContext).GetEnumerator();
                }

                return EmptyEnumerator<XdmItem>.INSTANCE;

            }
        }
    }
}
