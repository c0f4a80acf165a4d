using System.CodeDom.Compiler;
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_w3_org_1999_xlink;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xbrl.org/2003/linkbase")]
    [System.Xml.Serialization.XmlRootAttribute("definitionArc", Namespace="http://www.xbrl.org/2003/linkbase", IsNullable=false)]
    public class definitionArc : XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink.arcType {
        
        private contextElementType contextElementField;

        private bool closedField;
        
        private string targetRoleField;

        private bool usableField = true;

        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://xbrl.org/2005/xbrldt")]
        public contextElementType contextElement {
            get {
                return this.contextElementField;
            }
            set {
                this.contextElementField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="boolean", Namespace="http://xbrl.org/2005/xbrldt")]
        public bool closed {
            get {
                return this.closedField;
            }
            set {
                this.closedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="boolean", Namespace="http://xbrl.org/2005/xbrldt")]
        public bool usable {
            get {
                return this.usableField;
            }
            set {
                this.usableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Namespace="http://xbrl.org/2005/xbrldt")]
        public string targetRole {
            get {
                return this.targetRoleField;
            }
            set {
                this.targetRoleField = value;
            }
        }
    }
}
