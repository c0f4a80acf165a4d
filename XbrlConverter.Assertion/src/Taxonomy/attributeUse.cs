namespace XbrlConverter.Assertion.Taxonomy
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2001/XMLSchema")]
    public enum attributeUse
    {
        
        /// <remarks/>
        prohibited,
        
        /// <remarks/>
        optional,
        
        /// <remarks/>
        required,
    }
}
