/*
 * Evaluates unit-numerator for a unit element and returns one measure element. The measure is
 * taken first from a direct xbrli:measure child, and otherwise from divide/unitNumerator/measure.
 * The result is an empty sequence when the argument is empty or neither path yields a measure, and
 * only the first element found at each step is used.
 */
using System.Collections;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;

public class UnitNumeratorXfiCall : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        XdmNode item = null;
        if (arguments[0].MoveNext())
        {
            var unit = (XdmNode)arguments[0].Current;
            // For a simple unit such as <unit><measure>iso4217:USD</measure></unit>, the first
            // direct measure child is returned at once and the divide branch is never examined.
            var unitMeasure = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
            if (unitMeasure.MoveNext())
            {
                item = (XdmNode)unitMeasure.Current;
                return (item).GetEnumerator();
            }

            var divide = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
            var unitNumerator = new XdmNode();
            if (divide.MoveNext())
            {
                // Take a divide whose unitNumerator holds iso4217:USD and whose unitDenominator
                // holds xbrli:shares. Only the first unitNumerator and its first measure are read
                // here, giving the USD measure element.
                var unitDivide = ((XdmNode)divide.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitNumerator"));
                if (unitDivide.MoveNext())
                {
                    unitMeasure = ((XdmNode)unitDivide.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
                    if (unitMeasure.MoveNext())
                    {
                        // A unit with neither form keeps the initial null value.
                        item = (XdmNode)unitMeasure.Current;
                    }
                }
            }

            if (item == null)
            {
                return EmptyEnumerator<XdmItem>.INSTANCE;
            }
            else
            {
                return (item).GetEnumerator();
            }
        }
        else
        {
            // An empty argument sequence yields an empty result.
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
