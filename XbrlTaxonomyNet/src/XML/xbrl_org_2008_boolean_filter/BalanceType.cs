/*
 * Declares two element classes with no members of their own, so all of their data comes from the
 * inherited resource type.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_boolean_filter {
    /// <summary>
    /// The type and root names map an orFilter element, whether nested or as a document root, to
    /// this class.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "orFilter", Namespace = "http://xbrl.org/2008/filter/boolean")]
    [System.Xml.Serialization.XmlRootAttribute("orFilter", Namespace = "http://xbrl.org/2008/filter/boolean", IsNullable = false)]
    public class orFilter : XbrlTaxonomyNet.XML.xbrl_org_2008_variable.resourcetype { }

    /// <summary>
    /// Same mapping for andFilter, which differs from orFilter only in its element name.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "andFilter", Namespace = "http://xbrl.org/2008/filter/boolean")]
    [System.Xml.Serialization.XmlRootAttribute("andFilter", Namespace = "http://xbrl.org/2008/filter/boolean", IsNullable = false)]
    public class andFilter : XbrlTaxonomyNet.XML.xbrl_org_2008_variable.resourcetype { }
}
