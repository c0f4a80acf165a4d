using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.Deserializers;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase {
    /// <summary>
    /// XBRL 2.1 linkbase (xbrl-linkbase-2003): the root, the standard extended links, resources and
    /// arcs. The links are read in place by their deserializers and their children are walked as
    /// taxonomy elements.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("linkbase", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class linkbase {
        [XmlAttribute(DataType = "ID")]
        public string id { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("presentationLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    [XmlTypeCustomDeserializer(typeof(PresentationLinkDeserializer), true)]
    public class presentationLink : extendedType { }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("definitionLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    [XmlTypeCustomDeserializer(typeof(DefinitionLinkDeserializer), true)]
    public class definitionLink : extendedType { }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("labelLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    [XmlTypeCustomDeserializer(typeof(LabelLinkDeserializer), true)]
    public class labelLink : extendedType { }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("referenceLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    [XmlTypeCustomDeserializer(typeof(ReferenceLinkDeserializer), true)]
    public class referenceLink : extendedType { }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("calculationLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class calculationLink : extendedType { }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("footnoteLink", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class footnoteLink : extendedType { }

    /// <summary>
    /// Concept label; xml:lang is kept among AnyAttr.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("label", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class label : resourceType {
        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr { get; set; }
    }

    /// <summary>
    /// Concept reference: its parts (elements of the reference part schemas) are kept as XML.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("reference", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    [XmlTypeCustomDeserializer(typeof(ReferenceDeserializer))]
    public class reference : resourceType {
        [XmlAnyElement]
        public XmlElement[] part { get; set; }

        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("presentationArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class presentationArc : arcType {
        [XmlAttribute(DataType = "anyURI")]
        public string preferredLabel { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("calculationArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class calculationArc : arcType { }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("labelArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class labelArc : arcType { }

    [XmlType(AnonymousType = true, Namespace = "http://www.xbrl.org/2003/linkbase")]
    [XmlRoot("referenceArc", Namespace = "http://www.xbrl.org/2003/linkbase", IsNullable = false)]
    public class referenceArc : arcType { }

    /// <summary>
    /// xbrldt:contextElement of has-hypercube arcs (xbrldt-2005).
    /// </summary>
    [XmlType(Namespace = "http://xbrl.org/2005/xbrldt")]
    public enum contextElementType {
        segment,
        scenario,
    }
}
