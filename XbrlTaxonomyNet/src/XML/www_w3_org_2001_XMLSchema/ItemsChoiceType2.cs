using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

namespace XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2001/XMLSchema", IncludeInSchema=false)]
    public enum ItemsChoiceType2 {
        all = 0,
        anyAttribute = 1,
        attribute = 2,
        attributeGroup = 3,
        choice = 4,
        complexContent = 5,
        group = 6,
        sequence = 7,
        simpleContent = 8,
    }
}
