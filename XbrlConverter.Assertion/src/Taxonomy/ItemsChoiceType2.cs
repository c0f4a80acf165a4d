namespace XbrlConverter.Assertion.Taxonomy
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType2
    {
        
        /// <remarks/>
        all,

        /// <remarks/>
        anyAttribute,

        /// <remarks/>
        attribute,

        /// <remarks/>
        attributeGroup,

        /// <remarks/>
        choice,

        /// <remarks/>
        complexContent,

        /// <remarks/>
        group,

        /// <remarks/>
        sequence,

        /// <remarks/>
        simpleContent,
    }
}
