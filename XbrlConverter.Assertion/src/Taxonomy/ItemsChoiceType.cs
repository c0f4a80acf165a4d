namespace XbrlConverter.Assertion.Taxonomy
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType
    {
        
        /// <remarks/>
        all,
        
        /// <remarks/>
        any,
        
        /// <remarks/>
        choice,
        
        /// <remarks/>
        element,
        
        /// <remarks/>
        group,
        
        /// <remarks/>
        sequence,
    }
}
