using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.XML.xbrl_org_2014_table_model {
    /// <summary>
    /// Table model (http://xbrl.org/2014/table/model): the laid-out table the structural model
    /// produces, with headers per axis. The open-aspect and node attributes on headers and cells
    /// are the program's own additions.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = "http://xbrl.org/2014/table/model")]
    [XmlRoot("tableModel", Namespace = "http://xbrl.org/2014/table/model", IsNullable = false)]
    public class tableModel {
        [XmlElement("tableSet")]
        public tableSettype[] tableSet { get; set; }
    }

    [XmlType(TypeName = "tableSet.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class tableSettype {
        [XmlElement("label")]
        public labeltype[] label { get; set; }

        [XmlElement("table")]
        public tabletype[] table { get; set; }
    }

    [XmlType(TypeName = "table.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class tabletype {
        [XmlElement("headers", typeof(headerstype))]
        public object[] Items { get; set; }
    }

    [XmlType(TypeName = "headers.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class headerstype {
        [XmlElement("group")]
        public grouptype[] group { get; set; }

        [XmlAttribute]
        public axistype axis { get; set; }

        [XmlAttribute]
        public string childNodeOpenAspectName { get; set; }
    }

    [XmlType(TypeName = "group.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class grouptype {
        [XmlElement("label")]
        public labeltype[] label { get; set; }

        [XmlElement("header")]
        public headertype[] header { get; set; }
    }

    [XmlType(TypeName = "header.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class headertype {
        [XmlElement("cell")]
        public List<headerCelltype> cell { get; set; }
    }

    [XmlType(TypeName = "headerCell.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class headerCelltype {
        [XmlElement("label")]
        public labeltype[] label { get; set; }

        [XmlElement("constraint")]
        public constrainttype[] constraint { get; set; }

        [XmlAttribute]
        public string span { get; set; }

        [XmlAttribute]
        public bool rollup { get; set; }

        [XmlAttribute]
        public string tagSelector { get; set; }

        [XmlAttribute]
        public bool emptyNode { get; set; }

        [XmlAttribute]
        public bool forDataEntry { get; set; }

        [XmlAttribute]
        public string nodeOpenAspectName { get; set; }

        [XmlAttribute]
        public string childNodeOpenAspectName { get; set; }

        [XmlAttribute]
        public string idOpenAspectNode { get; set; }
    }

    /// <summary>
    /// One aspect value a header cell imposes: the aspect name ("concept", "period", "unit",
    /// "entityIdentifier" or a dimension QName), its value as XML nodes and the rule-set tag.
    /// </summary>
    [XmlType(TypeName = "constraint.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class constrainttype {
        public string aspect { get; set; }

        public valuetype value { get; set; }

        [XmlAttribute]
        public string tag { get; set; }
    }

    [XmlType(TypeName = "value.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class valuetype {
        [XmlText]
        [XmlAnyElement]
        public XmlNode[] Any { get; set; }
    }

    [XmlType(TypeName = "label.type", Namespace = "http://xbrl.org/2014/table/model")]
    public class labeltype {
        [XmlAttribute("role")]
        public string Role { get; set; }

        [XmlAttribute("lang", Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Lang { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
