/*
 * Reads the decimals attribute of a fact node and returns it as an XDM atomic value, throwing
 * DynamicError when the attribute is absent or is neither INF nor an integer.
 */
using System.Collections.Generic;
using Saxon.Api;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal class DecimalsXfiCall : ExtensionFunctionCall
	{
		public DecimalsXfiCall()
		{
		}

		public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
		{
			IEnumerator<XdmItem> e = arguments[0];
			if (!e.MoveNext())
				yield break;

			XdmNode node = e.Current as XdmNode;
			if (node != null)
			{
				string decimals = node.GetAttributeValue(new QName("", "decimals"));
				if (decimals == null)
				{
					throw new DynamicError("Не найдено атрибут decimals (xfie:ItemIsNotNumeric)");
				}
				if (decimals == "INF")
				{
					yield return new XdmAtomicValue(decimals);
					yield break;
				}
				long numDecimals;
				// For example, "-3" becomes the long -3 and "INF" is returned as a string, while
				// "2.5" or an empty value fails TryParse and reaches the throw.
				if (long.TryParse(decimals, out numDecimals))
				{
					yield return new XdmAtomicValue(numDecimals);
					yield break;
				}
				throw new DynamicError("Атрибут decimals не является целым числом (xfie:ItemIsNotNumeric)");
			}
		}
	}
}
