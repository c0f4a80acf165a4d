/*
 * Returns the xbrli:measure element inside a unit's divide/unitDenominator. The result is an empty
 * sequence when the argument is empty, when the unit has a direct measure child, or when no
 * denominator measure is found. The item variable stays null until such a measure is found, and
 * that decides the result.
 */
using System.Collections;
using Saxon.Api;

namespace XbrlConverter.Assertion.Formula.Functions;

public class UnitDenominatorXfiCall : ExtensionFunctionCall
{
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
    {
        XdmNode item = null;
        if (arguments[0].MoveNext())
        {
            var unit = (XdmNode)arguments[0].Current;
            // A unit without divide has no denominator and returns an empty sequence.
            var unitMeasure = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
            // Any direct measure child marks a simple unit, so the result is empty even if a
            // divide also appears.
            if (unitMeasure.MoveNext())
            {
                return EmptyEnumerator<XdmItem>.INSTANCE;
            }

            var divide = unit.EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "divide"));
            var unitDenominator = new XdmNode();
            // Only the first divide and, within it, the first unitDenominator are examined.
            if (divide.MoveNext())
            {
                var unitDivide = ((XdmNode)divide.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "unitDenominator"));
                if (unitDivide.MoveNext())
                {
                    unitMeasure = ((XdmNode)unitDivide.Current).EnumerateAxis(XdmAxis.Child, new QName("http://www.xbrl.org/2003/instance", "measure"));
                    // Keeps only the last measure inside unitDenominator, whereas unit-numerator
                    // keeps the first one.
                    while (unitMeasure.MoveNext())
                    {
                        item = (XdmNode)unitMeasure.Current;
                    }
                }
            }

            // item is still null if divide, unitDenominator or its measure children are missing.
            if (item == null)
            {
                return EmptyEnumerator<XdmItem>.INSTANCE;
            }
            else
            {
                // Enumerating the node yields the measure element itself as the single result
                // item.
                return (item).GetEnumerator();
            }
        }
        else
        {
            // An empty argument sequence gives an empty result.
            return EmptyEnumerator<XdmItem>.INSTANCE;
        }
    }
}
