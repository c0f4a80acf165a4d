using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet.XML.xbrl_org_2010_generic_message {
    /// <summary>
    /// Generic message (msg:message, generic-message-2010): the text is the first node of Any;
    /// xml:lang and separator are kept among AnyAttr.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2010/message")]
    [XmlRoot("message", Namespace = "http://xbrl.org/2010/message", IsNullable = false)]
    public class message : resourceType {
        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr { get; set; }
    }
}
