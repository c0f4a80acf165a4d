using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.Deserializers;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_generic {
    /// <summary>
    /// Generic link (gen:link, generic-link-2008): read in place, its children are walked as
    /// taxonomy elements; attributes outside XLink are kept in AnyAttr.
    /// </summary>
    [XmlType(Namespace = "http://xbrl.org/2008/generic")]
    [XmlRoot("link", Namespace = "http://xbrl.org/2008/generic", IsNullable = false)]
    [XmlTypeCustomDeserializer(typeof(GenericLinkDeserializer), true)]
    public class linkTypeWithOpenAttrs : extendedType {
        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr { get; set; }
    }

    /// <summary>
    /// Generic arc (gen:arc).
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/generic")]
    [XmlRoot("arc", Namespace = "http://xbrl.org/2008/generic", IsNullable = false)]
    public class arc : arcType { }
}
