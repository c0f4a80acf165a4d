/*
 * Returns the segment node under the entity of the context a fact refers to, resolving the fact's
 * contextRef attribute through the instance document.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextSegmentXfiCall : ExtensionFunctionCall
	{
		private InstanceDocument instanceDocument;

		public ContextSegmentXfiCall(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}

		public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
		{
			IEnumerator<XdmItem> e = arguments[0];
			if (!e.MoveNext())
				yield break;

			XdmNode node = e.Current as XdmNode;
			if (node != null)
			{
				string contextRef = node.GetAttributeValue(new QName("", "contextRef"));
				if (String.IsNullOrEmpty(contextRef))
				{
					throw new DynamicError("Не найден обязательный атрибут contextRef");
				}

				Context ctx = instanceDocument.GetContextById(contextRef);
				if (ctx == null)
				{
					throw new DynamicError("Не найден контекст contextRef = " + contextRef);
				}
				// Entity is read directly but Segment through ?., so a context whose entity has no
				// segment yields the empty sequence rather than an error.
				XdmNode itemNode = ctx.Entity.Segment?.XdmNode;
				if (itemNode != null)
					yield return itemNode;
			}
			else yield break;
		}
	}
}
