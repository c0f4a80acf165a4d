using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace XPath2ExpressionNet.Functions;

public class PrecisionXfiCall : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        string precision = null;

        if (arguments[0].MoveNext())
        {
            // Reads the unprefixed precision attribute; if there are several, the last one wins.
            var attributes = ((XdmNode)arguments[0].Current).EnumerateAxis(XdmAxis.Attribute, new QName("precision"));
            while (attributes.MoveNext())
            {
                var target = (XdmNode)attributes.Current;
                precision = target.StringValue;
            }
            if (precision == null)
            {
                // A fact with decimals instead of precision gets the inferred precision; a fact
                // with neither raises xfie:ItemIsNotNumeric.
                var fact = (XdmNode)arguments[0].Current;
                string decimals = null;
                var decimalsAttributes = fact.EnumerateAxis(XdmAxis.Attribute, new QName("decimals"));
                while (decimalsAttributes.MoveNext())
                {
                    decimals = ((XdmNode)decimalsAttributes.Current).StringValue;
                }
                if (decimals == null)
                {
                    throw new XfiException("xfie:ItemIsNotNumeric");
                }
                precision = InferPrecision(fact.StringValue.Trim(), decimals.Trim());
            }
            // A number is returned as the xs:integer the function declares; INF stays a string.
            return (long.TryParse(precision, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value)
                ? new XdmAtomicValue(value) : new XdmAtomicValue(precision)).GetEnumerator();
        }
        else
        {
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }

    private static string InferPrecision(string value, string decimals)
    {
        if (decimals == "INF")
        {
            return "INF";
        }
        double number = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        if (number == 0)
        {
            return "0";
        }
        long result = (long)Math.Floor(Math.Log10(Math.Abs(number))) + 1 + long.Parse(decimals, CultureInfo.InvariantCulture);
        return Math.Max(result, 0L).ToString(CultureInfo.InvariantCulture);
    }
}
