/*
 * Returns the start of a period element as an xs:dateTime. It takes the first child element named
 * startDate or instant, parses its text with DateTime.TryParse and formats it as a lexical
 * xs:dateTime. A period with neither child raises XfiException with xfie:PeriodIsForever, and text
 * that cannot be parsed raises XfiException quoting it.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    public class PeriodStartXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            string res = null;
            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                // The whole child axis is read so that either of two element names can be matched.
                IEnumerator i = source.EnumerateAxis(XdmAxis.Child);
                while (i.MoveNext())
                {
                    XdmNode child = (XdmNode)i.Current;
                    // Text and comment children are skipped; only elements are compared.
                    if (child.NodeKind == XmlNodeType.Element)
                    {
                        string localname = child.NodeName.LocalName;
                        // Matching is by local name in any namespace, and the first startDate or
                        // instant in document order wins.
                        if (localname.Equals("startDate") || localname.Equals("instant"))
                        {
                            res = child.StringValue;
                            break;
                        }
                    }
                }
                // Neither child was found, as for a forever period, so there is no start to
                // return.
                if (res == null)
                    throw new XfiException("error xfie:PeriodIsForever");

                XdmAtomicValue result = null; ;
                Processor p = new Processor();
                DateTime date;
                // A date-only value gives midnight at the start of that day: "2016-01-01" becomes
                // 2016-01-01T00:00:00, with no day added, unlike the period end.
                if (DateTime.TryParse(res, out date))
                {
                    // The processor lets XdmAtomicValue build an xs:dateTime from the lexical
                    // string; no time zone is written.
                    result = new XdmAtomicValue(date.ToString("yyyy-MM-ddTHH:mm:ss"), new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), p);
                }
                else
                {
                    throw new XfiException("Period start date could not be parsed: " + res);
                }
                return (IXdmEnumerator)result.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
