using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

namespace XBRLConverter.Assertion.Taxonomy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType {
        all = 0,
        any = 1,
        choice = 2,
        element = 3,
        group = 4,
        sequence = 5,
    }
}
