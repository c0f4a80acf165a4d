using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet.XML.xbrl_org_2016_assertion_severity {
    /// <summary>
    /// Assertion severity 1.0 (http://xbrl.org/2016/assertion-severity): the severity resources an
    /// assertion-unsatisfied-severity arc points to; the element tells the severity.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2016/assertion-severity")]
    [XmlRoot("ok", Namespace = "http://xbrl.org/2016/assertion-severity", IsNullable = false)]
    public class ok : resourceType { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2016/assertion-severity")]
    [XmlRoot("warning", Namespace = "http://xbrl.org/2016/assertion-severity", IsNullable = false)]
    public class warning : resourceType { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2016/assertion-severity")]
    [XmlRoot("error", Namespace = "http://xbrl.org/2016/assertion-severity", IsNullable = false)]
    public class error : resourceType { }
}
