using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;

namespace XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink {
    /// <summary>
    /// XBRL extended link (xl-2003), the base of the standard and generic links.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xbrl.org/2003/XLink")]
    public class extendedType : XbrlTaxonomyNet.XML.www_w3_org_1999_xlink.extended { }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xbrl.org/2003/XLink")]
    public enum useEnum {
        optional,
        prohibited,
    }
}
