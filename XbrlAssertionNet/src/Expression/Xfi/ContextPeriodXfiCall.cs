/*
 * Maps a fact node to the period node of its context: the contextRef attribute is looked up
 * through the instance document and the context's Period node is yielded.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextPeriodXfiCall : ExtensionFunctionCall
	{
		private readonly InstanceDocument instanceDocument;

		public ContextPeriodXfiCall(InstanceDocument instanceDocument)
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
				// The attribute is read with an empty namespace, so only an unprefixed contextRef
				// counts; a missing or empty value, or an id with no matching context, each throw
				// DynamicError.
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
				XdmNode itemNode = ctx.Period.XdmNode;
				if (itemNode != null)
					yield return itemNode;
			}
			else yield break;
		}
	}
}
