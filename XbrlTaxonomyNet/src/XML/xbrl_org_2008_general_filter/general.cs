using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_general_filter {
    /// <summary>
    /// General filter 1.0 (http://xbrl.org/2008/filter/general): an XPath test.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/general")]
    [XmlRoot("general", Namespace = "http://xbrl.org/2008/filter/general", IsNullable = false)]
    public class general : resourcetype {
        [XmlAttribute]
        public string test { get; set; }
    }
}
