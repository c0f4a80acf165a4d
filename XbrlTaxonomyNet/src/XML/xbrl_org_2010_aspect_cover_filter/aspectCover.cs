using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2010_aspect_cover_filter {
    /// <summary>
    /// Aspect cover filter 1.0 (http://xbrl.org/2010/filter/aspect-cover): the covered aspects and
    /// dimensions in document order, ItemsElementName telling each kind.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2010/filter/aspect-cover")]
    [XmlRoot("aspectCover", Namespace = "http://xbrl.org/2010/filter/aspect-cover", IsNullable = false)]
    public class aspectCover : resourcetype {
        [XmlElement("aspect", typeof(aspectCoverAspect))]
        [XmlElement("dimension", typeof(dimensionmodel))]
        [XmlElement("excludeDimension", typeof(dimensionmodel))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2010/filter/aspect-cover")]
    public enum aspectCoverAspect {
        all,
        concept,
        [XmlEnum("entity-identifier")]
        entityidentifier,
        location,
        period,
        unit,
        [XmlEnum("complete-segment")]
        completesegment,
        [XmlEnum("complete-scenario")]
        completescenario,
        [XmlEnum("non-XDT-segment")]
        nonXDTsegment,
        [XmlEnum("non-XDT-scenario")]
        nonXDTscenario,
        dimensions,
    }

    /// <summary>
    /// The dimension QName, or an expression giving it, in Item.
    /// </summary>
    [XmlType(TypeName = "dimension.model", Namespace = "http://xbrl.org/2010/filter/aspect-cover")]
    public class dimensionmodel {
        [XmlElement("qname", typeof(XmlQualifiedName))]
        [XmlElement("qnameExpression", typeof(string))]
        public object Item { get; set; }
    }

    [XmlType(Namespace = "http://xbrl.org/2010/filter/aspect-cover", IncludeInSchema = false)]
    public enum ItemsChoiceType {
        aspect,
        dimension,
        excludeDimension,
    }
}
