/*
 * Returns the scenario node of the context a fact refers to, found by looking up the fact's
 * contextRef attribute in the instance document.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextScenarioXfiCall : ExtensionFunctionCall
	{
		private InstanceDocument instanceDocument;

		public ContextScenarioXfiCall(InstanceDocument instanceDocument)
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
				// A context without a scenario leaves Scenario null, so the null-conditional gives
				// null and the call yields the empty sequence; lookup failures before this point
				// throw instead.
				XdmNode itemNode = ctx.Scenario?.XdmNode;
				if (itemNode != null)
					yield return itemNode;
			}
			else yield break;
		}
	}
}
