using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.Deserializers;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter {
    /// <summary>
    /// Concept filters 1.0 (http://xbrl.org/2008/filter/concept): name, period type and data type.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/concept")]
    [XmlRoot("conceptName", Namespace = "http://xbrl.org/2008/filter/concept", IsNullable = false)]
    public class conceptName : resourcetype {
        [XmlElement("concept")]
        public qnamemodel[] concept { get; set; }
    }

    /// <summary>
    /// periodType is "instant" or "duration".
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/concept")]
    [XmlRoot("conceptPeriodType", Namespace = "http://xbrl.org/2008/filter/concept", IsNullable = false)]
    public class conceptPeriodType : resourcetype {
        [XmlAttribute]
        public string periodType { get; set; }
    }

    /// <summary>
    /// Its type element hides the xlink type attribute of the base, which XmlSerializer cannot
    /// map, so the element is read by its own deserializer.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/concept")]
    [XmlRoot("conceptDataType", Namespace = "http://xbrl.org/2008/filter/concept", IsNullable = false)]
    [XmlTypeCustomDeserializer(typeof(ConceptDataTypeDeserializer))]
    public class conceptDataType : resourcetype {
        [XmlElement("type")]
        public new qnamemodel type { get; set; }

        [XmlAttribute]
        public bool strict { get; set; }
    }

    /// <summary>
    /// A QName, or an expression giving one, in Item.
    /// </summary>
    [XmlType(TypeName = "qname.model", Namespace = "http://xbrl.org/2008/filter/concept")]
    public class qnamemodel {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        public object Item { get; set; }
    }
}
