using System.Collections.Generic;
using System.Xml;

namespace XbrlConverter.Model.Load.Instance
{
    /// <summary>
    /// Root of an XBRL report as read for loading: its schemaRef elements, xml:base and the
    /// namespaces declared on the root.
    /// </summary>
    public class XbrlInstance
    {
        public List<SimpleType> SchemaRef { get; } = new List<SimpleType>();

        public string XmlBase { get; set; }

        public XmlNamespaceManager Namespaces { get; } = new XmlNamespaceManager(new NameTable());
    }

    /// <summary>
    /// An xlink simple link, such as link:schemaRef.
    /// </summary>
    public class SimpleType
    {
        public string Type { get; set; }

        public string Href { get; set; }
    }
}
