using System.Xml;
using System.Xml.Serialization;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_formula {
    /// <summary>
    /// Formula 1.0 aspect rules (http://xbrl.org/2008/formula), as table rule nodes use them:
    /// concept, entity identifier, period, unit and explicit and typed dimension.
    /// </summary>
    [XmlType(TypeName = "abstract.aspect.type", Namespace = "http://xbrl.org/2008/formula")]
    public abstract class abstractaspecttype { }

    [XmlType(TypeName = "abstract.dimension.aspect.type", Namespace = "http://xbrl.org/2008/formula")]
    public abstract class abstractdimensionaspecttype : abstractaspecttype {
        [XmlAttribute]
        public XmlQualifiedName dimension { get; set; }
    }

    /// <summary>
    /// A QName, or an expression giving one, in Item.
    /// </summary>
    [XmlType(TypeName = "qname.model", Namespace = "http://xbrl.org/2008/formula")]
    public class qnamemodel {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectConcept : abstractaspecttype {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectEntityIdentifier : abstractaspecttype {
        [XmlAttribute]
        public string value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectPeriod : abstractaspecttype {
        [XmlElement("forever", typeof(aspectsAbstractaspectPeriodForever))]
        [XmlElement("instant", typeof(aspectsAbstractaspectPeriodInstant))]
        [XmlElement("duration", typeof(aspectsAbstractaspectPeriodDuration))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectPeriodForever { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectPeriodInstant {
        [XmlAttribute]
        public string value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectPeriodDuration {
        [XmlAttribute]
        public string start { get; set; }

        [XmlAttribute]
        public string end { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectUnit : abstractaspecttype {
        [XmlElement("multiplyBy")]
        public aspectsAbstractaspectUnitMultiplyBy[] multiplyBy { get; set; }

        [XmlElement("divideBy")]
        public aspectsAbstractaspectUnitDivideBy[] divideBy { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectUnitMultiplyBy {
        [XmlAttribute]
        public string measure { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class aspectsAbstractaspectUnitDivideBy {
        [XmlAttribute]
        public string measure { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class explicitDimension : abstractdimensionaspecttype {
        [XmlElement("member", typeof(qnamemodel))]
        [XmlElement("omit", typeof(explicitDimensionOmit))]
        public object Item { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class explicitDimensionOmit { }

    /// <summary>
    /// Item is the xpath expression, the typed member element written inside value, or omit.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class typedDimension : abstractdimensionaspecttype {
        [XmlElement("xpath", typeof(string))]
        [XmlElement("omit", typeof(typedDimensionOmit))]
        public object Item { get; set; }

        [XmlElement("value")]
        public typedDimensionValue value {
            get => Item is XmlElement member ? new typedDimensionValue { Any = member } : null;
            set => Item = value?.Any ?? Item;
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class typedDimensionValue {
        [XmlAnyElement]
        public XmlElement Any { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/formula")]
    public class typedDimensionOmit { }
}
