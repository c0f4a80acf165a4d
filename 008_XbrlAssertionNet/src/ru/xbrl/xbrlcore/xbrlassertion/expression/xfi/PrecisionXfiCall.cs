using System.Collections.Generic;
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
            // A missing precision attribute is reported with the ItemIsNotNumeric error.
            var precision = elementNode.GetAttributeValue(new QName("", "precision"));
            if (precision == null) {
                throw new DynamicError("Не найдено атрибут precision (xfie:ItemIsNotNumeric)");
            }

            // "INF" is returned as a string and any other value as an integer. For example, "2"
            // gives 2, "-3" gives -3, and "2.5" raises an error.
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
}
