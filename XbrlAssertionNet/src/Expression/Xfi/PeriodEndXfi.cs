/*
 * Implements xfi:period-end over a period node. The Processor passed in is needed to build
 * xs:dateTime values. The call scans the period's element children for the first endDate or
 * instant, parses its text, moves a midnight time to the next day, and returns one xs:dateTime. A
 * period with neither child, or text that does not parse, raises XfiException. An empty argument
 * gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Saxon.Api;
using XbrlAssertionNet.Exceptions;

namespace XbrlAssertionNet.Expression.Xfi;

internal class PeriodEndXfi(Processor processor) : ExtensionFunctionDefinition
{
    public override QName FunctionName => new("xfi", "http://www.xbrl.org/2008/function/instance", "period-end");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => [new XdmSequenceType(XdmAnyNodeType.Instance, ' ')];

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new PeriodEndXfiCall(processor);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(new QName("http://www.w3.org/2001/XMLSchema", "dateTime")), '?');
    }

}

internal class PeriodEndXfiCall(Processor processor) : ExtensionFunctionCall
{

    /// <summary>
    /// Call is not an iterator, so the XfiExceptions below are thrown directly when Call runs.
    /// </summary>
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        string? dateString = null;
        if (arguments[0].MoveNext())
        {
            // The cast relies on the declared node argument type. Only the first argument item is
            // read.
            IEnumerator<XdmNode>? axisEnum = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child);
            while (axisEnum.MoveNext())
            {
                XdmNode child = axisEnum.Current;
                if (child.NodeKind == XmlNodeType.Element)
                {
                    string nodeName = child.NodeName.LocalName;
                    // Only local names are compared. In a duration period, startDate is skipped
                    // and the loop stops at endDate.
                    if (nodeName.Equals("endDate") || nodeName.Equals("instant"))
                    {
                        dateString = child.StringValue;
                        break;
                    }
                }
                
            }

            // This is reached when no endDate or instant child exists, as in a forever period.
            if (dateString == null)
            {
                throw new XfiException("error xfie:PeriodIsForever");
            }

            XdmAtomicValue? date = null;
            if (DateTime.TryParse(dateString, out DateTime dateTime))
            {
                // A date-only end is treated as the end of that day. For example, "2020-12-31"
                // parses to 2020-12-31T00:00:00 and becomes 2021-01-01T00:00:00. Any value at
                // exactly 00:00:00 is shifted the same way, including one written with an explicit
                // time.
                if (dateTime.Hour == 0 && dateTime.Minute == 0 && dateTime.Second == 0)
                {
                    dateTime = dateTime.AddDays(1);
                }
                // The format string keeps no fractional seconds and no time zone, so the
                // xs:dateTime carries neither.
                date = new XdmAtomicValue(dateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                    new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), processor);
            }
            else 
            {
                throw new XfiException("error in PeriodEndXfiCall incorrect date string " + dateString);
            }

            // date cannot be null here, because a failed parse has already thrown.
            return date!.GetEnumerator();
        }
        
        return EmptyEnumerator<XdmItem>.INSTANCE;
    }
}
