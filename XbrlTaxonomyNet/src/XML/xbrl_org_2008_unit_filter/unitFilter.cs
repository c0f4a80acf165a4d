using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_unit_filter {
    /// <summary>
    /// Unit filters 1.0 (http://xbrl.org/2008/filter/unit).
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/unit")]
    [XmlRoot("singleMeasure", Namespace = "http://xbrl.org/2008/filter/unit", IsNullable = false)]
    public class singleMeasure : resourcetype {
        public qnamemodel measure { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/unit")]
    [XmlRoot("generalMeasures", Namespace = "http://xbrl.org/2008/filter/unit", IsNullable = false)]
    public class generalMeasures : resourcetype {
        [XmlAttribute]
        public string test { get; set; }
    }

    /// <summary>
    /// A QName, or an expression giving one, in Item.
    /// </summary>
    [XmlType(TypeName = "qname.model", Namespace = "http://xbrl.org/2008/filter/unit")]
    public class qnamemodel {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        public object Item { get; set; }
    }
}
