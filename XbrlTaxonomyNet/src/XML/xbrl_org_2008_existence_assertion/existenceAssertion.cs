using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_existence_assertion {
    /// <summary>
    /// Existence assertion (http://xbrl.org/2008/assertion/existence): a variable set with an
    /// optional test.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/assertion/existence")]
    [XmlRoot("existenceAssertion", Namespace = "http://xbrl.org/2008/assertion/existence", IsNullable = false)]
    public class existenceAssertion : variableSettype {
        [XmlAttribute]
        public string test { get; set; }
    }
}
