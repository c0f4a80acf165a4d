using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension {
    /// <summary>
    /// Dimension filters 1.0 (http://xbrl.org/2008/filter/dimension): explicit and typed.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/dimension")]
    [XmlRoot("explicitDimension", Namespace = "http://xbrl.org/2008/filter/dimension", IsNullable = false)]
    public class explicitDimension : resourcetype {
        public dimensionmodel dimension { get; set; }

        [XmlElement("member")]
        public membermodel[] member { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/dimension")]
    [XmlRoot("typedDimension", Namespace = "http://xbrl.org/2008/filter/dimension", IsNullable = false)]
    public class typedDimension : resourcetype {
        public dimensionmodel dimension { get; set; }

        [XmlAttribute]
        public string test { get; set; }
    }

    /// <summary>
    /// The dimension QName, or an expression giving it, in Item.
    /// </summary>
    [XmlType(TypeName = "dimension.model", Namespace = "http://xbrl.org/2008/filter/dimension")]
    public class dimensionmodel {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        public object Item { get; set; }
    }

    /// <summary>
    /// A member (ItemElementName tells qname, qnameExpression or variable), optionally with the
    /// link role, arc role and axis of the domain-member network to take members from.
    /// </summary>
    [XmlType(TypeName = "member.model", Namespace = "http://xbrl.org/2008/filter/dimension")]
    public class membermodel {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        [XmlElement("variable", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public object Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        [XmlElement(DataType = "anyURI")]
        public string linkrole { get; set; }

        [XmlElement(DataType = "anyURI")]
        public string arcrole { get; set; }

        public membermodelAxis axis { get; set; }
    }

    [XmlType(Namespace = "http://xbrl.org/2008/filter/dimension", IncludeInSchema = false)]
    public enum ItemChoiceType {
        qname,
        qnameExpression,
        variable,
    }

    /// <summary>
    /// Same order as Filters.MemberModelAxis, which is cast from it.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/dimension")]
    public enum membermodelAxis {
        [XmlEnum("child-or-self")]
        childorself,
        child,
        descendant,
        [XmlEnum("descendant-or-self")]
        descendantorself,
    }
}
