/*
 * Evaluates xfi:unit for a fact node. An empty argument or a non-node first item gives an empty
 * result. Otherwise the fact's contextRef must resolve to a context and its unitRef to a unit in
 * the shared instance document, and each failed lookup raises a Saxon DynamicError. The result is
 * the node of the unit that was found.
 */
using Saxon.Api;
using System.Collections.Generic;
using XbrlAssertionNet.Instance;
namespace ru.xbrl.xbrlcore.xbrlassertion.expression.xfi
{
    internal class UnitXfiCall(InstanceDocument instanceDocument) : ExtensionFunctionCall
    {
        private InstanceDocument instanceDocument = instanceDocument;
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            IEnumerator<XdmItem> items = arguments[0];
            if (!items.MoveNext()) yield break;
            if (items.Current is XdmNode node)
            {
                string? contextRef = node.GetAttributeValue(new QName("", "contextRef"));
                if (string.IsNullOrEmpty(contextRef))
                {
                    throw new DynamicError("Не найден обязательный атрибут contextRef");
                }

                // The context is looked up only so that a fact whose contextRef matches no context
                // is rejected; the context takes no part in the result.
                Context? cntxt = instanceDocument.GetContextById(contextRef);
                if (cntxt == null)
                {
                    throw new DynamicError("Не найден контекст contextRef = " + contextRef);
                }

                // This is checked after the context, so a fact that lacks both attributes reports
                // the contextRef error first.
                string? unitRef = node.GetAttributeValue(new QName("", "unitRef"));
                if (string.IsNullOrEmpty(unitRef))
                {
                    throw new DynamicError("Не найден обязательный атрибут unitRef");
                }

                Unit? unit = instanceDocument.GetUnitById(unitRef);
                if (unit == null)
                {
                    throw new DynamicError("Не найдена единица измерения unitRef = " + unitRef);
                }

                XdmNode? node2 = unit.XdmNode;
                yield return node2;
            }
            else yield break;
        }
    }
}
