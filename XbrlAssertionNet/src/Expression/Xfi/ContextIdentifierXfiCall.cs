/*
 * Resolves a fact node to the identifier node of its context's entity: it reads the contextRef
 * attribute, finds the context in the instance document and yields the identifier's XDM node.
 */
using System;
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class ContextIdentifierXfiCall : ExtensionFunctionCall
	{
		private readonly InstanceDocument instanceDocument;

		public ContextIdentifierXfiCall(InstanceDocument instanceDocument)
		{
			this.instanceDocument = instanceDocument;
		}


		public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
		{
			IEnumerator<XdmItem> e = arguments[0];
			// Only the first item of the argument is read, so an empty argument gives the empty
			// sequence and a non-node item also yields nothing.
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
				XdmNode itemNode = ctx.Entity.Identifier.XdmNode;
				// A null identifier node yields the empty sequence rather than an error.
				if (itemNode != null)
					yield return itemNode;
			}
			else yield break;
		}
	}
}
