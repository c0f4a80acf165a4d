using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

namespace XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType1 {
        all = 0,
        choice = 1,
        enumeration = 2,
        fractionDigits = 3,
        group = 4,
        length = 5,
        maxExclusive = 6,
        maxInclusive = 7,
        maxLength = 8,
        minExclusive = 9,
        minInclusive = 10,
        minLength = 11,
        pattern = 12,
        sequence = 13,
        simpleType = 14,
        totalDigits = 15,
        whiteSpace = 16,
    }
}
