using System.Collections;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;

public class MeasureNameXfiCall : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        if (arguments[0].MoveNext())
        {
            // Returns the measure's text, for example "iso4217:USD", as a QName resolved against
            // the in-scope namespaces of the measure element.
            var measure = (XdmNode)arguments[0].Current;
            return new XdmAtomicValue(new QName(measure.StringValue.Trim(), measure)).GetEnumerator();
        }
        else
        {
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
