using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2010_concept_relation_filter {
    /// <summary>
    /// Concept relation filter 1.0 (http://xbrl.org/2010/filter/concept-relation). Item is the
    /// source (variable, qname or qnameExpression), Item1 the link role, Item2 the link name,
    /// Item3 the arc role and Item4 the arc name, each as a value or an expression.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2010/filter/concept-relation")]
    [XmlRoot("conceptRelation", Namespace = "http://xbrl.org/2010/filter/concept-relation", IsNullable = false)]
    public class conceptRelation : resourcetype {
        [XmlElement("variable", typeof(string))]
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        [XmlElement("linkrole", typeof(string), DataType = "anyURI")]
        [XmlElement("linkroleExpression", typeof(string))]
        [XmlChoiceIdentifier("Item1ElementName")]
        public string Item1 { get; set; }

        [XmlIgnore]
        public Item1ChoiceType Item1ElementName { get; set; }

        [XmlElement("linkname", typeof(XmlQualifiedName))]
        [XmlElement("linknameExpression", typeof(string))]
        public object Item2 { get; set; }

        [XmlElement("arcrole", typeof(string), DataType = "anyURI")]
        [XmlElement("arcroleExpression", typeof(string))]
        [XmlChoiceIdentifier("Item3ElementName")]
        public string Item3 { get; set; }

        [XmlIgnore]
        public Item3ChoiceType Item3ElementName { get; set; }

        [XmlElement("arcname", typeof(XmlQualifiedName))]
        [XmlElement("arcnameExpression", typeof(string))]
        public object Item4 { get; set; }

        public conceptRelationAxis axis { get; set; }

        public string generations { get; set; }

        [XmlAttribute]
        public string test { get; set; }
    }

    /// <summary>
    /// The capitalised names are aliases of the element names, for callers that use them.
    /// </summary>
    [XmlType(Namespace = "http://xbrl.org/2010/filter/concept-relation", IncludeInSchema = false)]
    public enum ItemChoiceType {
        variable,
        qname,
        qnameExpression,
        [XmlIgnore] Variable = variable,
        [XmlIgnore] Qname = qname,
        [XmlIgnore] QnameExpression = qnameExpression,
    }

    [XmlType(Namespace = "http://xbrl.org/2010/filter/concept-relation", IncludeInSchema = false)]
    public enum Item1ChoiceType {
        linkrole,
        linkroleExpression,
        [XmlIgnore] Linkrole = linkrole,
        [XmlIgnore] LinkroleExpression = linkroleExpression,
    }

    [XmlType(Namespace = "http://xbrl.org/2010/filter/concept-relation", IncludeInSchema = false)]
    public enum Item3ChoiceType {
        arcrole,
        arcroleExpression,
        [XmlIgnore] Arcrole = arcrole,
        [XmlIgnore] ArcroleExpression = arcroleExpression,
    }

    [XmlType(TypeName = "axis.type", Namespace = "http://xbrl.org/2010/filter/concept-relation")]
    public enum conceptRelationAxis {
        [XmlEnum("child-or-self")]
        childorself,
        child,
        [XmlEnum("descendant-or-self")]
        descendantorself,
        descendant,
        [XmlEnum("parent-or-self")]
        parentorself,
        parent,
        [XmlEnum("ancestor-or-self")]
        ancestororself,
        ancestor,
        sibling,
        [XmlEnum("sibling-or-self")]
        siblingorself,
        [XmlEnum("sibling-or-descendant")]
        siblingordescendant,
    }
}
