using System.Xml;
using System.Xml.Serialization;

namespace XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema
{
	/// <summary>
	/// The parts of XML Schema (XMLSchema.xsd) a taxonomy schema is read for: imports and includes,
	/// the appinfo of annotations (linkbaseRef, roleType), the top-level elements (concepts) with
	/// their XBRL attributes, and the facets of inline types.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	[XmlRoot("schema", Namespace = "http://www.w3.org/2001/XMLSchema", IsNullable = false)]
	public class schema
	{
		[XmlElement("import", typeof(import))]
		[XmlElement("include", typeof(include))]
		public object[] Items { get; set; }

		[XmlElement("annotation")]
		public annotation[] annotation { get; set; }

		[XmlElement("element")]
		public topLevelElement[] element { get; set; }

		[XmlAttribute(DataType = "anyURI")]
		public string targetNamespace { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class import
	{
		[XmlAttribute(DataType = "anyURI")]
		public string @namespace { get; set; }

		[XmlAttribute(DataType = "anyURI")]
		public string schemaLocation { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class include
	{
		[XmlAttribute(DataType = "anyURI")]
		public string schemaLocation { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class annotation
	{
		[XmlElement("appinfo", typeof(appinfo))]
		[XmlElement("documentation", typeof(documentation))]
		public object[] Items { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class appinfo
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class documentation { }

	/// <summary>
	/// Base of the particles and derivations read only to be skipped.
	/// </summary>
	[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class annotated
	{
		[XmlAttribute(DataType = "ID")]
		public string id { get; set; }
	}

	/// <summary>
	/// A global element declaration with the XBRL attributes of a concept: xbrli:periodType and
	/// xbrli:balance, xbrldt:typedDomainRef, and the extensible enumeration domain and link role
	/// (1.0 as enum*, 2.0 as enum2*).
	/// </summary>
	[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class topLevelElement
	{
		[XmlElement("complexType", typeof(localComplexType))]
		[XmlElement("simpleType", typeof(localSimpleType))]
		public object Item { get; set; }

		[XmlAttribute(DataType = "NCName")]
		public string name { get; set; }

		[XmlAttribute(DataType = "ID")]
		public string id { get; set; }

		[XmlAttribute]
		public XmlQualifiedName type { get; set; }

		[XmlAttribute]
		public XmlQualifiedName substitutionGroup { get; set; }

		[XmlAttribute]
		public bool @abstract { get; set; }

		[XmlAttribute]
		public bool nillable { get; set; }

		[XmlAttribute(Namespace = "http://www.xbrl.org/2003/instance")]
		public XbrlPeriodTypeEnum periodType { get; set; }

		[XmlAttribute("balance", Namespace = "http://www.xbrl.org/2003/instance")]
		public XbrlBalanceTypeEnum balanceType { get; set; }

		[XmlAttribute(Namespace = "http://xbrl.org/2005/xbrldt")]
		public string typedDomainRef { get; set; }

		[XmlAttribute("domain", Namespace = "http://xbrl.org/2014/extensible-enumerations")]
		public XmlQualifiedName enumDomain { get; set; }

		[XmlAttribute("linkrole", Namespace = "http://xbrl.org/2014/extensible-enumerations")]
		public string enumLinkrole { get; set; }

		[XmlAttribute("domain", Namespace = "http://xbrl.org/2020/extensible-enumerations-2.0")]
		public XmlQualifiedName enum2Domain { get; set; }

		[XmlAttribute("linkrole", Namespace = "http://xbrl.org/2020/extensible-enumerations-2.0")]
		public string enum2Linkrole { get; set; }

		[XmlAttribute("headUsable", Namespace = "http://xbrl.org/2020/extensible-enumerations-2.0")]
		public bool enum2HeadUsable { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class localComplexType
	{
		[XmlElement("simpleContent", typeof(simpleContent))]
		[XmlElement("complexContent", typeof(annotated))]
		[XmlElement("sequence", typeof(annotated))]
		[XmlElement("choice", typeof(annotated))]
		[XmlElement("all", typeof(annotated))]
		[XmlElement("group", typeof(annotated))]
		[XmlElement("attribute", typeof(annotated))]
		[XmlElement("attributeGroup", typeof(annotated))]
		[XmlElement("anyAttribute", typeof(annotated))]
		[XmlChoiceIdentifier("ItemsElementName")]
		public object[] Items { get; set; }

		[XmlElement("ItemsElementName")]
		[XmlIgnore]
		public ItemsChoiceType2[] ItemsElementName { get; set; }
	}

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class simpleContent
	{
		[XmlElement("extension", typeof(annotated))]
		[XmlElement("restriction", typeof(restrictionType))]
		public object Item { get; set; }
	}

	/// <summary>
	/// Restriction of a complex type with simple content: its facets in document order.
	/// </summary>
	[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class restrictionType
	{
		[XmlElement("enumeration", typeof(facet))]
		[XmlElement("fractionDigits", typeof(numFacet))]
		[XmlElement("length", typeof(numFacet))]
		[XmlElement("maxExclusive", typeof(facet))]
		[XmlElement("maxInclusive", typeof(facet))]
		[XmlElement("maxLength", typeof(numFacet))]
		[XmlElement("minExclusive", typeof(facet))]
		[XmlElement("minInclusive", typeof(facet))]
		[XmlElement("minLength", typeof(numFacet))]
		[XmlElement("pattern", typeof(pattern))]
		[XmlElement("totalDigits", typeof(totalDigits))]
		[XmlElement("whiteSpace", typeof(facet))]
		[XmlChoiceIdentifier("ItemsElementName")]
		public object[] Items { get; set; }

		[XmlElement("ItemsElementName")]
		[XmlIgnore]
		public ItemsChoiceType1[] ItemsElementName { get; set; }

		[XmlAttribute]
		public XmlQualifiedName @base { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class localSimpleType
	{
		[XmlElement("restriction", typeof(restriction))]
		public object Item { get; set; }
	}

	/// <summary>
	/// Restriction of a simple type: its facets grouped by kind.
	/// </summary>
	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class restriction
	{
		[XmlElement("enumeration")]
		public facet[] enumeration { get; set; }

		[XmlElement("fractionDigits")]
		public numFacet[] fractionDigits { get; set; }

		[XmlElement("length")]
		public numFacet[] length { get; set; }

		[XmlElement("maxExclusive")]
		public facet[] maxExclusive { get; set; }

		[XmlElement("maxInclusive")]
		public facet[] maxInclusive { get; set; }

		[XmlElement("maxLength")]
		public numFacet[] maxLength { get; set; }

		[XmlElement("minExclusive")]
		public facet[] minExclusive { get; set; }

		[XmlElement("minInclusive")]
		public facet[] minInclusive { get; set; }

		[XmlElement("minLength")]
		public numFacet[] minLength { get; set; }

		[XmlElement("pattern")]
		public pattern[] pattern { get; set; }

		[XmlElement("totalDigits")]
		public totalDigits[] totalDigits { get; set; }

		[XmlElement("whiteSpace")]
		public facet[] whiteSpace { get; set; }

		[XmlAttribute]
		public XmlQualifiedName @base { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class facet
	{
		[XmlAttribute]
		public string value { get; set; }
	}

	[XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class numFacet : facet { }

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class pattern : facet { }

	[XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
	public class totalDigits : numFacet { }
}
