/*
 * Implements xfi:period-start, following the same pattern as period-end. The call scans the period
 * node's element children for the first startDate or instant, parses its text, and returns an
 * xs:dateTime made with the Processor. Unlike period-end, a midnight time is kept as is, so
 * "2020-01-01" yields 2020-01-01T00:00:00. Missing children raise XfiException with
 * xfie:PeriodIsForever, text that does not parse raises XfiException, and an empty argument gives
 * an empty result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Saxon.Api;
using XbrlAssertionNet.Exceptions;

namespace XbrlAssertionNet.Expression.Xfi;

internal class PeriodStartXfi(Processor processor) : ExtensionFunctionDefinition
{
    public override QName FunctionName => new("xfi","http://www.xbrl.org/2008/function/instance","period-start");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => [new XdmSequenceType(XdmAnyNodeType.Instance, ' ')];

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new PeriodStartXfiCall(processor);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(new QName("http://www.w3.org/2001/XMLSchema", "dateTime")), '?');
    }
}

internal class PeriodStartXfiCall(Processor processor) : ExtensionFunctionCall
{

    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        string? dateString = null;
        if (arguments[0].MoveNext())
        {
            // The cast depends on Saxon supplying a node, as declared in ArgumentTypes. Only the
            // first argument item is examined.
            IEnumerator<XdmNode>? axisEnum = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child);
            while (axisEnum.MoveNext())
            {
                XdmNode child = axisEnum.Current;
                if (child.NodeKind == XmlNodeType.Element)
                {
                    string nodeName = child.NodeName.LocalName;
                    // Only local names are compared, and the first match stops the loop, so
                    // endDate is never read.
                    if (nodeName.Equals("startDate") || nodeName.Equals("instant"))
                    {
                        dateString = child.StringValue;
                        break;
                    }
                }
                
            }
            
            
            if (dateString == null)
            {
                throw new XfiException("error xfie:PeriodIsForever");
            }

            XdmAtomicValue? date = null;
            // This overload of DateTime.TryParse reads the text with the current culture's
            // formatting rules.
            if (DateTime.TryParse(dateString, out DateTime dateTime))
            {
                date = new XdmAtomicValue(dateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
                    new QName("http://www.w3.org/2001/XMLSchema", "dateTime"), processor);
            }
            else
            {
                throw new XfiException("error in PeriodStartXfiCall incorrect date string " + dateString);
            }

            // date is non-null here, because a failed parse has already thrown in the else branch.
            return date!.GetEnumerator();
        }

        return EmptyEnumerator<XdmItem>.INSTANCE;
    }
}
