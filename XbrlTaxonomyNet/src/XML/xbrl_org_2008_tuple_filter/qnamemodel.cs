using System.Xml;
using System.Xml.Serialization;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_tuple_filter {
    /// <summary>
    /// Tuple filters 1.0 (http://xbrl.org/2008/filter/tuple): a QName, or an expression giving
    /// one, in Item.
    /// </summary>
    [XmlType(TypeName = "qname.model", Namespace = "http://xbrl.org/2008/filter/tuple")]
    public class qnamemodel {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        public object Item { get; set; }
    }
}
