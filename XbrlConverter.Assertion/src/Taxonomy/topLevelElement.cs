namespace XbrlConverter.Assertion.Taxonomy
{
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// The part of the XML Schema classes (XMLSchema.xsd, as xsd.exe shapes them) that Concept reads:
    /// a top-level element with its XBRL attributes, and the base of its anonymous type. Element and
    /// type names are those of XMLSchema.xsd, so an element serialized from another copy of these
    /// classes deserializes here.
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
    }

    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class localComplexType
    {
        [XmlElement("simpleContent", typeof(simpleContent))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType2[] ItemsElementName { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class simpleContent
    {
        [XmlElement("restriction", typeof(restrictionType))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class restrictionType
    {
        [XmlAttribute]
        public XmlQualifiedName @base { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class localSimpleType
    {
        [XmlElement("restriction", typeof(restriction))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class restriction
    {
        [XmlAttribute]
        public XmlQualifiedName @base { get; set; }
    }
}
