/*
 * Turns a colon-separated name string into an XmlQualifiedName by splitting at the last colon.
 */
using System;
using System.Linq;
using System.Xml;

namespace XBRLConverter.Model
{
	public static class QnameExtension
	{
		public static XmlQualifiedName GetQname(this string aspectNameString)
		{
			XmlQualifiedName AspectName = null;
			if (aspectNameString.Contains(":"))
			{
				string[] splitName = aspectNameString.Split(new char[] { ':' });
				var axisName = splitName[splitName.Length-1];
				// Everything before the last colon becomes the namespace, so "a:b:c" yields name
				// "c" with namespace "a:b"; both parts are trimmed. A string without a colon gets
				// an empty namespace.
				var axisNamespace = aspectNameString.Substring(0, aspectNameString.Length - axisName.Length-1);
				AspectName = new XmlQualifiedName(axisName.Trim(), axisNamespace.Trim());
			}
			else
				AspectName = new XmlQualifiedName(aspectNameString.Trim());
			return AspectName;
		}
	}
}
