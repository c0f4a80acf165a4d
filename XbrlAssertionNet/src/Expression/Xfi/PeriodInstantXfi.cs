/*
 * Implements xfi:period-instant. From the period node passed in, it takes the instant child and
 * returns its date as an xs:dateTime built with the Processor. A period without an instant child
 * raises XfiException. Text that does not parse yields an empty result. No midnight shift applies,
 * so "2020-12-31" gives 2020-12-31T00:00:00.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Exceptions;

namespace XbrlAssertionNet.Expression.Xfi;

internal class PeriodInstantXfi(Processor processor) : ExtensionFunctionDefinition
{
    public override QName FunctionName => new("xfi","http://www.xbrl.org/2008/function/instance","period-instant");

    public override int MinimumNumberOfArguments => 1;

    public override int MaximumNumberOfArguments => 1;

    public override XdmSequenceType[] ArgumentTypes => [
        new XdmSequenceType(XdmAnyNodeType.Instance, ' ')
    ];

    public override bool TrustResultType => true;

    public override ExtensionFunctionCall MakeFunctionCall()
    {
        return new PeriodInstantXfiCall(processor);
    }

    public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
    {
        return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(new QName("http://www.w3.org/2001/XMLSchema", "dateTime")), '?');
    }
}

internal class PeriodInstantXfiCall(Processor processor) : ExtensionFunctionCall
{

    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        string? dateString = null;
        if (arguments[0].MoveNext()) //context
        {
            // The QName filter matches instant elements only in the XBRL 2003 instance namespace.
            // An instant in another namespace counts as missing and raises the error below.
            IEnumerator<XdmNode>? results =
                ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Child,
                    new QName("http://www.xbrl.org/2003/instance", "instant"));
            if (results == null || !results.MoveNext())
            {
                throw new XfiException("error xfie:PeriodIsNotInstant");
            }

            // Only the first matching instant is used, and any later ones are ignored.
            if (results.Current != null)
            {
                if (results.Current.StringValue != null)
                {
                    dateString = results.Current.StringValue;
                }
            }

            XdmAtomicValue? date = null;
            // If the instant text does not parse, dateString stays null or
            // fails TryParse, and the function returns empty without raising an error.
            if (DateTime.TryParse(dateString, out DateTime dateTime))
            { 
                // The format drops fractional seconds and any time zone from the parsed value.
                date = new XdmAtomicValue(dateTime.ToString("yyyy-MM-ddTHH:mm:ss"),new QName("http://www.w3.org/2001/XMLSchema","dateTime"),processor);
            }

            return date == null ? EmptyEnumerator<XdmItem>.INSTANCE : date.GetEnumerator();
        }

        return EmptyEnumerator<XdmItem>.INSTANCE;
    }

}
