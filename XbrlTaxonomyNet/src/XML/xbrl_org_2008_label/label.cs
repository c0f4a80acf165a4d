using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_label {
    /// <summary>
    /// Generic label (label:label, generic-label-2008); xml:lang is kept among AnyAttr.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/label")]
    [XmlRoot("label", Namespace = "http://xbrl.org/2008/label", IsNullable = false)]
    public class label : resourceType {
        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr { get; set; }
    }
}
