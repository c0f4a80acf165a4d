using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_period_filter {
    /// <summary>
    /// Period filters 1.0 (http://xbrl.org/2008/filter/period).
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/period")]
    [XmlRoot("period", Namespace = "http://xbrl.org/2008/filter/period", IsNullable = false)]
    public class period : resourcetype {
        [XmlAttribute]
        public string test { get; set; }
    }

    /// <summary>
    /// Base of periodStart, periodEnd and periodInstant: date and optional time expressions.
    /// </summary>
    [XmlType(TypeName = "datetime.model", Namespace = "http://xbrl.org/2008/filter/period")]
    public abstract class datetimemodel : resourcetype {
        [XmlAttribute]
        public string date { get; set; }

        [XmlAttribute]
        public string time { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/period")]
    [XmlRoot("periodStart", Namespace = "http://xbrl.org/2008/filter/period", IsNullable = false)]
    public class periodStart : datetimemodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/period")]
    [XmlRoot("periodEnd", Namespace = "http://xbrl.org/2008/filter/period", IsNullable = false)]
    public class periodEnd : datetimemodel { }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/period")]
    [XmlRoot("periodInstant", Namespace = "http://xbrl.org/2008/filter/period", IsNullable = false)]
    public class periodInstant : datetimemodel { }

    /// <summary>
    /// Matches instants against the start or end of the duration bound to variable.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/period")]
    [XmlRoot("instantDuration", Namespace = "http://xbrl.org/2008/filter/period", IsNullable = false)]
    public class instantDuration : resourcetype {
        [XmlAttribute]
        public string variable { get; set; }

        [XmlAttribute]
        public instantDurationBoundary boundary { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/filter/period")]
    public enum instantDurationBoundary {
        start,
        end,
    }
}
