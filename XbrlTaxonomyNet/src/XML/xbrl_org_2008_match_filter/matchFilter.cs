using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter {
    /// <summary>
    /// Match filters 1.0 (http://xbrl.org/2008/filter/match): each element matches one aspect
    /// with the fact bound to variable; the element's class tells which aspect.
    /// </summary>
    [XmlType(TypeName = "match.model", Namespace = "http://xbrl.org/2008/filter/match")]
    public abstract class matchmodel : resourcetype {
        [XmlAttribute]
        public string variable { get; set; }

        [XmlAttribute]
        public bool matchAny { get; set; }
    }

    [XmlType(TypeName = "dimension.match.model", Namespace = "http://xbrl.org/2008/filter/match")]
    public abstract class dimensionmatchmodel : matchmodel {
        [XmlAttribute]
        public XmlQualifiedName dimension { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchConcept", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchConcept : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchLocation", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchLocation : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchUnit", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchUnit : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchEntityIdentifier", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchEntityIdentifier : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchPeriod", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchPeriod : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchSegment", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchSegment : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchScenario", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchScenario : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchNonXDTSegment", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchNonXDTSegment : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchNonXDTScenario", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchNonXDTScenario : matchmodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/match")]
    [XmlRoot("matchDimension", Namespace = "http://xbrl.org/2008/filter/match", IsNullable = false)]
    public class matchDimension : dimensionmatchmodel { }
}
