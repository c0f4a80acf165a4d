using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

namespace XBRLConverter.Assertion.Taxonomy
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema")]
    public enum formChoice {
        qualified = 0,
        unqualified = 1,
    }
}
