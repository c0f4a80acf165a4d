using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink;

namespace XbrlTaxonomyNet.XML.xbrl_org_2008_variable {
    /// <summary>
    /// Variables 1.0 (http://xbrl.org/2008/variable): the base of the formula resources, variable
    /// sets, parameters, variables, preconditions and the arcs that join them.
    /// </summary>
    [XmlType(TypeName = "resource.type", Namespace = "http://xbrl.org/2008/variable")]
    public class resourcetype : resourceType { }

    /// <summary>
    /// Base of the assertions and formulas.
    /// </summary>
    [XmlType(TypeName = "variableSet.type", Namespace = "http://xbrl.org/2008/variable")]
    public class variableSettype : resourcetype {
        [XmlAttribute(DataType = "token")]
        public string aspectModel { get; set; }

        [XmlAttribute]
        public bool implicitFiltering { get; set; }
    }

    [XmlType(TypeName = "parameter.type", Namespace = "http://xbrl.org/2008/variable")]
    [XmlRoot("parameter", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
    public class extendedParameter : resourcetype {
        [XmlAttribute]
        public XmlQualifiedName name { get; set; }

        [XmlAttribute]
        public string select { get; set; }

        [XmlAttribute]
        public bool required { get; set; }

        [XmlAttribute]
        public XmlQualifiedName @as { get; set; }
    }

    [XmlType(TypeName = "precondition.type", Namespace = "http://xbrl.org/2008/variable")]
    [XmlRoot("precondition", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
    public class extendedPrecondition : resourcetype {
        [XmlAttribute]
        public string test { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/variable")]
    [XmlRoot("factVariable", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
    public class factVariable : resourcetype {
        [XmlAttribute]
        public bool bindAsSequence { get; set; }

        [XmlAttribute]
        public bool nils { get; set; }

        [XmlAttribute]
        public bool matches { get; set; }

        [XmlAttribute]
        public string fallbackValue { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/variable")]
    [XmlRoot("generalVariable", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
    public class generalVariable : resourcetype {
        [XmlAttribute]
        public bool bindAsSequence { get; set; }

        [XmlAttribute]
        public string select { get; set; }
    }

    /// <summary>
    /// Variable arc; name is the variable QName as written (prefix:local).
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/variable")]
    [XmlRoot("variableArc", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
    public class variableArc : arcType {
        [XmlAttribute]
        public string name { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/variable")]
    [XmlRoot("variableFilterArc", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
    public class variableFilterArc : arcType {
        [XmlAttribute]
        public bool complement { get; set; }

        [XmlAttribute]
        public bool cover { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2008/variable")]
    [XmlRoot("variableSetFilterArc", Namespace = "http://xbrl.org/2008/variable", IsNullable = false)]
    public class variableSetFilterArc : arcType {
        [XmlAttribute]
        public bool complement { get; set; }
    }
}
