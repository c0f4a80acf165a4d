/*
 * Extension function call that returns a fact element's precision. It returns an integer, or the
 * string "INF". When the element has no precision attribute, the precision is derived from its
 * value and its decimals attribute.
 */
using System.Collections.Generic;
using System.Globalization;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace ru.xbrl.xbrlcore.xbrlassertion.expression.xfi;

class PrecisionXfiCall : ExtensionFunctionCall {
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context) {
        var iterator = arguments[0];

        if (!iterator.MoveNext()) {
            yield break; // останавливаем процесс
        }

        // Элемент
        if (iterator.Current is XdmNode elementNode) {
            // A fact with decimals instead of precision gets the inferred precision; a fact with
            // neither is reported with the ItemIsNotNumeric error.
            var precision = elementNode.GetAttributeValue(new QName("", "precision"));
            // A fact with neither precision nor decimals raises a dynamic error.
            if (precision == null) {
                var decimals = elementNode.GetAttributeValue(new QName("", "decimals"));
                if (decimals == null) {
                    throw new DynamicError("Не найдено атрибут precision (xfie:ItemIsNotNumeric)");
                }
                precision = InferPrecision(elementNode.StringValue.Trim(), decimals.Trim());
            }

            // "INF" is returned as a string atomic value. Every other precision must parse as a
            // long integer.
            if (precision == "INF") {
                yield return new XdmAtomicValue(precision);
                yield break;
            }

            if (long.TryParse(precision, out var precisionLong)) {
                yield return new XdmAtomicValue(precisionLong);
            } else {
                throw new DynamicError("Атрибут precision не является целым числом (xfie:ItemIsNotNumeric)");
            }
        }
    }

    /// <summary>
    /// Computes precision as the digits before the decimal point plus decimals, using
    /// floor(log10(|value|)) + 1 + decimals. For 1234.56 with decimals 2: 3 + 1 + 2 = 6. For 0.0123
    /// with decimals 2: -2 + 1 + 2 = 1. A negative result is raised to 0, so 1234 with decimals -5
    /// gives 0.
    /// </summary>
    private static string InferPrecision(string value, string decimals) {
        if (decimals == "INF") {
            return "INF";
        }
        double number = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        // A value of zero gives "0" before log10 is taken, because log10 of zero is negative
        // infinity.
        if (number == 0) {
            return "0";
        }
        long result = (long)Math.Floor(Math.Log10(Math.Abs(number))) + 1 + long.Parse(decimals, CultureInfo.InvariantCulture);
        return Math.Max(result, 0L).ToString(CultureInfo.InvariantCulture);
    }
}
