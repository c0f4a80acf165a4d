using System.Xml.Linq;

namespace XbrlConverter.Assertion.Utilities
{
	public static class MyExtensions
	{
		/// <summary>
		/// Value of the attribute with this local name, in any namespace; "" when there is none.
		/// </summary>
		public static string GetAttributeValue(this XElement element, string localName)
		{
			foreach (XAttribute attribute in element.Attributes())
			{
				if (attribute.Name.LocalName.Equals(localName))
					return attribute.Value;
			}
			return "";
		}
	}
}
