/*
 * Finds the identifier child of an entity node by scanning the argument node's children and
 * yielding the first one whose local name matches Entity.IdentifierQName.
 */
using System.Collections.Generic;
using Saxon.Api;
using XbrlAssertionNet.Instance;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class EntityIdentifierXfiCall : ExtensionFunctionCall
	{
		private readonly InstanceDocument instanceDocument;

		public EntityIdentifierXfiCall(InstanceDocument instanceDocument)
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
				IEnumerator<XdmNode> axis = node.EnumerateAxis(XdmAxis.Child);
				while (axis.MoveNext())
				{
					XdmNode itemNode = axis.Current;
					// Only local names are compared, so a child with that name in any namespace
					// matches; when none matches, the result is the empty sequence.
					if (itemNode != null && itemNode.NodeName.LocalName == Entity.IdentifierQName.LocalName)
					{
						yield return itemNode;
						yield break;
					}
				}
			}
		}
	}
}
