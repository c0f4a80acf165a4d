/*
 * Extension function call that takes a fact element node, reads its unitRef attribute and returns
 * the unit node with that id from the instance document. An empty argument gives an empty result.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace ru.xbrl.xbrlcore.xbrlassertion.expression.xfi;

class UnitXfiCall(InstanceDocument? instanceDocument) : ExtensionFunctionCall {
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context) {
        var iterator = arguments[0];

        if (!iterator.MoveNext()) {
            yield break; // останавливаем процесс
        }

        // Ссылка на единицу измерения
        if (iterator.Current is XdmNode unitNode) {
            var unitRef = unitNode.GetAttributeValue(new QName("", "unitRef"));
            if (string.IsNullOrEmpty(unitRef)) {
                throw new DynamicError("Не найден обязательный атрибут unitRef");
            }

            // The instance document must have been supplied; an id with no matching unit raises a
            // dynamic error.
            var unit = instanceDocument!.GetUnitById(unitRef);
            if (unit == null) {
                throw new DynamicError("Не найден контекст unitRef = " + unitRef);
            }

            yield return unit.XdmNode;
        }
    }
}
