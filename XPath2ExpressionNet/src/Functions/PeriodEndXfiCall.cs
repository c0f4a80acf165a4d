/*
 * Returns the end of a period element as an xs:dateTime. It takes the first child element named
 * endDate or instant, parses its text with DateTime.TryParse and writes it back in lexical form. A
 * period with neither child raises XfiException with xfie:PeriodIsForever, and text that cannot be
 * parsed raises XfiException quoting that text.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace XPath2ExpressionNet.Functions
{
    public class PeriodEndXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            string res = null;
            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                // The whole child axis is read here, rather than a named child, because two
                // element names are accepted.
                IEnumerator i = source.EnumerateAxis(XdmAxis.Child);
                while (i.MoveNext())
                {
                    XdmNode child = (XdmNode)i.Current;
                    // The child axis also yields text and comment nodes, so only elements are
                    // checked.
                    if (child.NodeKind == XmlNodeType.Element)
                    {
                        string localname = child.NodeName.LocalName;
                        // Names are compared by local name, in any namespace; whichever of endDate
                        // or instant comes first in document order is used.
                        if (localname.Equals("endDate") || localname.Equals("instant"))
                        {
                            res = child.StringValue;
                            break;
                        }
                    }
                }

                if (res == null)
                    throw new XfiException("error xfie:PeriodIsForever");

                XdmAtomicValue result = null; ;
                // The processor is needed by the XdmAtomicValue constructor that builds a typed
                // value from a lexical string.
                Processor p = new Processor();
                DateTime date;
                // For example "2016-06-30" becomes xs:dateTime "2016-07-01T00:00:00", midnight at the
                // end of that day, with no time zone.
                if (DateTime.TryParse(res, out date))
                {
                    // A value containing 'T' already has a time and is kept unchanged, e.g.
                    // "2016-06-30T12:00:00" stays 2016-06-30T12:00:00; only date-only values are
                    // moved forward one day.
                    if (res.IndexOf('T') < 0)
                        date = date.AddDays(1);
                    // The format string writes no time-zone designator, so the xs:dateTime is
                    // built without a zone.
                    result = new XdmAtomicValue(date.ToString("yyyy-MM-ddTHH:mm:ss"), new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), p);
                }
                else
                {
                    throw new XfiException("Period end date could not be parsed: " + res);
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
