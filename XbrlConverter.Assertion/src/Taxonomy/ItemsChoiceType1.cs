namespace XbrlConverter.Assertion.Taxonomy
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType1
    {
        
        /// <remarks/>
        all,
        
        /// <remarks/>
        choice,
        
        /// <remarks/>
        enumeration,
        
        /// <remarks/>
        fractionDigits,
        
        /// <remarks/>
        group,
        
        /// <remarks/>
        length,
        
        /// <remarks/>
        maxExclusive,
        
        /// <remarks/>
        maxInclusive,
        
        /// <remarks/>
        maxLength,
        
        /// <remarks/>
        minExclusive,
        
        /// <remarks/>
        minInclusive,
        
        /// <remarks/>
        minLength,
        
        /// <remarks/>
        pattern,
        
        /// <remarks/>
        sequence,
        
        /// <remarks/>
        simpleType,
        
        /// <remarks/>
        totalDigits,
        
        /// <remarks/>
        whiteSpace,
    }
}
