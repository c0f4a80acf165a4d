/*
 * Adds an optional "id" XML attribute, in the XBRL XLink namespace, on top of the base XLink
 * resource type, so XmlSerializer reads and writes it with the inherited members.
 */
using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;

namespace XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink {
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xbrl.org/2003/XLink")]
    public class resourceType : XbrlTaxonomyNet.XML.www_w3_org_1999_xlink.resourceTypeXlink {
        
        /// <summary>
        /// Stays null when the attribute is absent, and XmlSerializer then leaves it out on output.
        /// </summary>
        private string idField;
        
        [System.Xml.Serialization.XmlAttributeAttribute("id")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
