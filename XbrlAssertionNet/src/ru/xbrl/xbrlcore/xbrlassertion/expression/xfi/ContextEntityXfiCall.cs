/*
 * Extension function call that takes a fact element node, reads its contextRef attribute and
 * returns the entity node of the matching context in the instance document. An empty argument
 * gives an empty result.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace ru.xbrl.xbrlcore.xbrlassertion.expression.xfi;

public class ContextEntityXfiCall(InstanceDocument? instanceDocument) : ExtensionFunctionCall {
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context) {
        var iterator = arguments[0];

        if (!iterator.MoveNext()) {
            yield break; // останавливаем процесс
        }

        // Ссылка на контекст
        if (iterator.Current is XdmNode contextNode) {
            var contextRef = contextNode.GetAttributeValue(new QName("", "contextRef"));
            if (string.IsNullOrEmpty(contextRef)) {
                throw new DynamicError("Не найден обязательный атрибут contextRef");
            }

            // The instance document must have been supplied; a contextRef with no matching context
            // raises a dynamic error.
            var context1 = instanceDocument!.GetContextById(contextRef);
            if (context1 == null) {
                throw new DynamicError("Не найден контекст contextRef = " + contextRef);
            }

            yield return context1.Entity.XdmNode;
        }
    }
}
