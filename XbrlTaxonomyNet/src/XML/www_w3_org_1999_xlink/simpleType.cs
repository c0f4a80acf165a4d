using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace XbrlTaxonomyNet.XML.www_w3_org_1999_xlink
{
	[Serializable]
	[GeneratedCode("xsd", "4.6.1055.0")]
	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/1999/xlink")]
	public enum simpleType
	{
		simple,
		extended,
		locator,
		arc,
		resource,
		title
	}
}
