using System;

namespace XbrlConverter.Model
{
    // NOTE: Generated code may require at least .NET Framework 4.5 or .NET Core/Standard 2.0.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xbrl.org/2016/taxonomy-package")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://xbrl.org/2016/taxonomy-package", ElementName="taxonomyPackage", IsNullable=false)]
    public class taxonomyPackage {
        
        private string identifierField;
        
        private string nameField;
        
        private string versionField;
        
        private taxonomyPackageEntryPoint[] entryPointsField;

        private string langField;
        
        public string identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.w3.org/XML/1998/namespace")]
        public string lang {
            get {
                return this.langField;
            }
            set {
                this.langField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xbrl.org/2016/taxonomy-package")]
    public class taxonomyPackageEntryPoint {
        
        private string nameField;
        
        private string descriptionField;
        
        private taxonomyPackageEntryPointEntryPointDocument entryPointDocumentField;
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public taxonomyPackageEntryPointEntryPointDocument entryPointDocument {
            get {
                return this.entryPointDocumentField;
            }
            set {
                this.entryPointDocumentField = value;
            }
        }
    }
}
