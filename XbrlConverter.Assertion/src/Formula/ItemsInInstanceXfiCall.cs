/*
 * Evaluates an XPath extension call that takes one element and returns, in document order, its
 * direct child elements carrying a contextRef attribute with no namespace. Only the first item of
 * the argument is examined. An empty argument gives an empty sequence, and so does an element with
 * no such children.
 */
using Saxon.Api;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XbrlConverter.Assertion.Formula
{
    namespace Functions {
  
        public class ItemsInInstanceXfiCall: ExtensionFunctionCall
        {
            public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>? [] arguments,DynamicContext context)
            {
                if (arguments[0].MoveNext())
                {
                    IEnumerator items = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child);
                    List<XdmItem> itemsWithContext = new List<XdmItem>();

                    while(items.MoveNext())
                    {
                        XdmNode current = (XdmNode)items.Current;

                        // Text, comments and elements without contextRef are skipped. Only the
                        // attribute's presence is tested, not its value.
                        if(current.NodeKind == XmlNodeType.Element && current.EnumerateAxis(XdmAxis.Attribute,new QName("","contextRef")).MoveNext())
                        {
                            itemsWithContext.Add(current);
                        }
                    }

                   return new XdmValue(itemsWithContext).GetEnumerator();                 
                }

                return EmptyEnumerator<XdmItem>.INSTANCE;

            }
        }
    }
} 
