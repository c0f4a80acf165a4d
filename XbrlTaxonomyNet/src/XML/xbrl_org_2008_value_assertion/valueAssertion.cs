using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_value_assertion {
    /// <summary>
    /// Value assertion (http://xbrl.org/2008/assertion/value): a variable set with a test.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/assertion/value")]
    [XmlRoot("valueAssertion", Namespace = "http://xbrl.org/2008/assertion/value", IsNullable = false)]
    public class valueAssertion : variableSettype {
        [XmlAttribute]
        public string test { get; set; }
    }
}
