/*
 * Yields the XDM node of the context a fact refers to, located through the fact's unprefixed
 * contextRef attribute in the instance document.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextXfiCall : ExtensionFunctionCall
	{
		private InstanceDocument instanceDocument;

		public ContextXfiCall(InstanceDocument instanceDocument)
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
				// Once the context is found, its node is the single result. An empty argument or a
				// non-node item returns nothing, and a bad contextRef has already thrown.
				yield return ctx.XdmNode;
			}
			else yield break;
		}
	}
}
