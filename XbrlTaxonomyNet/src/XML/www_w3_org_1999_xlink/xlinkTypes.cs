using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace XbrlTaxonomyNet.XML.www_w3_org_1999_xlink
{
	/// <summary>
	/// XLink extended link (xlink-2003): the xlink attributes only; its locators, arcs and
	/// resources are read as taxonomy elements of their own.
	/// </summary>
	[XmlType(Namespace = "http://www.w3.org/1999/xlink")]
	public class extended
	{
		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public typeType type { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string role { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string title { get; set; }
	}

	/// <summary>
	/// XLink locator. The element is link:loc (XBRL 2.1 linkbase); title1 is the xlink:title
	/// attribute (title is the name of the child title element in the schema).
	/// </summary>
	[XmlType(Namespace = "http://www.w3.org/1999/xlink")]
	[XmlRoot("loc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
	public class locatorType
	{
		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public typeType type { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string href { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string role { get; set; }

		[XmlAttribute("title", Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string title1 { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string label { get; set; }
	}

	/// <summary>
	/// XLink arc. The Specified flags tell whether show and actuate were written.
	/// </summary>
	[XmlType(Namespace = "http://www.w3.org/1999/xlink")]
	public class arcTypeXlink
	{
		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public typeType type { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string arcrole { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string title { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public showType show { get; set; }

		[XmlIgnore]
		public bool showSpecified { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public actuateType actuate { get; set; }

		[XmlIgnore]
		public bool actuateSpecified { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string from { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string to { get; set; }
	}

	/// <summary>
	/// XLink resource; mixed content, so a label's text is the first node of Any.
	/// </summary>
	[XmlType(Namespace = "http://www.w3.org/1999/xlink")]
	public class resourceTypeXlink
	{
		[XmlText]
		[XmlAnyElement]
		public XmlNode[] Any { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public typeType type { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string role { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string title { get; set; }

		[XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/1999/xlink")]
		public string label { get; set; }
	}
}
