/*
 * Returns the instant of a period element as an xs:dateTime. It reads the first direct
 * xbrli:instant child, parses its text with DateTime.TryParse and builds the typed value through a
 * Saxon Processor. A period without an instant child raises XfiException with
 * xfie:PeriodIsNotInstant, unparsable text raises XfiException quoting that text, and an empty
 * argument gives an empty sequence.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    public class PeriodInstantXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            string res = null;
            if ((arguments[0]).MoveNext())
            {
                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;
                // Only a direct instant child in the XBRL 2003 instance namespace is accepted.
                IEnumerator i = source.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "instant"));
                if (i == null)
                {
                    throw new XfiException("error xfie:PeriodIsNotInstant");
                }

                while (i.MoveNext())
                {
                    XdmNode child = (XdmNode)i.Current;
                    res = child.StringValue;
                    // The break keeps the first instant child.
                    break;
                }

                // A duration or forever period has no instant child, so res stays null and this
                // error is raised.
                if (res == null)
                {
                    throw new XfiException("error xfie:PeriodIsNotInstant");
                }

                XdmAtomicValue result = null; ;
                Processor p = new Processor();
                DateTime date;
                // Unlike the period end, a date-only instant is not moved forward: "2016-06-30"
                // gives 2016-06-30T00:00:00, the start of that day.
                if (DateTime.TryParse(res, out date))
                {
                    // No time-zone designator is written, so the result carries no zone.
                    result = new XdmAtomicValue(date.ToString("yyyy-MM-ddTHH:mm:ss"), new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), p);
                }
                else
                {
                    throw new XfiException("Period instant date could not be parsed: " + res);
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
