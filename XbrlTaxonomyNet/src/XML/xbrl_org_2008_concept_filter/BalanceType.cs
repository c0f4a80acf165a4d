using System.CodeDom.Compiler;
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xbrl.org/2008/filter/concept")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://xbrl.org/2008/filter/concept", IsNullable=false)]
    public class conceptCustomAttribute : XbrlTaxonomyNet.XML.xbrl_org_2008_variable.resourcetype {
        
        private qnamemodel attributeField;
        
        private string valueField;
        
        public qnamemodel attribute {
            get {
                return this.attributeField;
            }
            set {
                this.attributeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xbrl.org/2008/filter/concept")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://xbrl.org/2008/filter/concept", IsNullable=false)]
    public class conceptSubstitutionGroup : XbrlTaxonomyNet.XML.xbrl_org_2008_variable.resourcetype {
        
        private qnamemodel substitutionGroupField;

        private bool strictField;
        
        public qnamemodel substitutionGroup {
            get {
                return this.substitutionGroupField;
            }
            set {
                this.substitutionGroupField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool strict {
            get {
                return this.strictField;
            }
            set {
                this.strictField = value;
            }
        }
    }
}
