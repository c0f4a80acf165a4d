/*
 * Evaluates xfi:segment. It takes the first argument item and, if that item is a node, resolves
 * its contextRef in the instance document and returns the segment node of that context's entity.
 * An empty argument or a non-node item yields an empty sequence. A missing or empty contextRef, or
 * an id with no matching context, raises a Saxon DynamicError.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;

namespace XbrlAssertionNet.Expression.Xfi
{

    internal class SegmentXfiCall(Instance.InstanceDocument instanceDocument) : ExtensionFunctionCall
    {
        private Instance.InstanceDocument instanceDocument = instanceDocument;

        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            IEnumerator<XdmItem> items = arguments[0];

            if (!items.MoveNext()) yield break;

            if (items.Current is XdmNode node)
            {
                String? contextRef = node.GetAttributeValue(new QName("", "contextRef"));

                if (String.IsNullOrEmpty(contextRef))
                {
                    throw new DynamicError("Не найден обязательный атрибут contextRef");
                }

                Instance.Context? context1 = instanceDocument.GetContextById(contextRef);
                if (context1 == null)
                {
                    throw new DynamicError("Не найден контекст contextRef = " + contextRef);
                }

                // If either the Entity or its Segment is missing, the result is empty, not an
                // error.
                XdmNode? node1 = context1.Entity?.Segment?.XdmNode;
                if (node1 != null)
                {
                    yield return node1;
                }
                else
                {
                    yield break;
                }
            }
            else
            {
                yield break;
            }
        }
    }
}
