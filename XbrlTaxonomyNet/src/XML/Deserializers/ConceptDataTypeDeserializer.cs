using System.Xml;

namespace XbrlTaxonomyNet.XML.Deserializers
{
    public class ConceptDataTypeDeserializer : ResourceTypeDeserializer, Utilities.XmlTypeDeserializer
    {
        public object Deserialize(XmlReader reader)
        {
            // conceptDataType names its type element like the xlink type attribute of its base, so
            // XmlSerializer cannot map it and the element is read here, up to its closing tag.
            var filter = new XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter.conceptDataType();
            Deserialize(reader, filter);
            filter.strict = XmlConvert.ToBoolean(reader.GetAttribute("strict") ?? "false");
            filter.type = new XbrlTaxonomyNet.XML.xbrl_org_2008_concept_filter.qnamemodel();
            if (reader.IsEmptyElement)
            {
                return filter;
            }
            reader.Read();
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && "conceptDataType".Equals(reader.LocalName)))
            {
                if (reader.NodeType == XmlNodeType.Element && "qname".Equals(reader.LocalName))
                {
                    // The prefix is resolved against the namespaces in scope on the reader.
                    filter.type.Item = reader.ReadElementContentAs(typeof(XmlQualifiedName), reader as IXmlNamespaceResolver);
                }
                else if (reader.NodeType == XmlNodeType.Element && "qnameExpression".Equals(reader.LocalName))
                {
                    filter.type.Item = reader.ReadElementContentAsString();
                }
                else
                {
                    reader.Read();
                }
            }
            return filter;
        }
    }
}
