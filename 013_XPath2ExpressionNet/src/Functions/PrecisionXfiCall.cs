using Saxon.Api;
using System.Collections.Generic;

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
                // A fact without precision raises xfie:ItemIsNotNumeric, even if the fact is
                // numeric but gives decimals.
                throw new XfiException("xfie:ItemIsNotNumeric");
            }
            // Returns the attribute text as a string atomic value, not a parsed integer.
            return new XdmAtomicValue(precision).GetEnumerator();
        }
        else
        {
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
