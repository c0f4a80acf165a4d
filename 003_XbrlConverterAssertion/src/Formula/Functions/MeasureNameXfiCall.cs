using System.Collections;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;

public class MeasureNameXfiCall : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        if (arguments[0].MoveNext())
        {
            // Returns the measure's text, for example "iso4217:USD", as a string atomic value, not
            // a resolved QName.
            return new XdmAtomicValue(((XdmNode)arguments[0].Current).StringValue).GetEnumerator();
        }
        else
        {
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
