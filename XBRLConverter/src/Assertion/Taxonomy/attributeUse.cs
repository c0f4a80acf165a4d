using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

namespace XBRLConverter.Assertion.Taxonomy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.w3.org/2001/XMLSchema")]
    public enum attributeUse {
        prohibited = 0,
        optional = 1,
        required = 2,
    }
}
