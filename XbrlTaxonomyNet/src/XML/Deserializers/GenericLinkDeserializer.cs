/*
 * Builds a generic link from the current element: the shared helper fills its xlink type, role and
 * title, then every attribute outside the xlink namespace, including namespace declarations, is
 * copied into AnyAttr.
 */
using System.Xml;
using System.Collections.Generic;

namespace XbrlTaxonomyNet.XML.Deserializers
{
    public class GenericLinkDeserializer : LinkDeserializer, Utilities.XmlTypeDeserializer
    {
        /// <summary>
        /// Shared only as a factory for the copied attributes, so each of them belongs to this one
        /// document.
        /// </summary>
        private static XmlDocument xmlDocument = new XmlDocument();
        public object Deserialize(XmlReader reader)
        {
            var link = new XbrlTaxonomyNet.XML.xbrl_org_2008_generic.linkTypeWithOpenAttrs();
            Deserialize(reader, link);
            var anyAttr = new List<XmlAttribute>();
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (!NAMESPACE_URI.Equals(reader.NamespaceURI))
                {
                    XmlAttribute attribute = xmlDocument.CreateAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                    attribute.Value = reader.Value;
                    anyAttr.Add(attribute);
                }
            }
            // Returns the reader from the last attribute to the element itself, so the caller
            // continues from the element.
            reader.MoveToElement();
            link.AnyAttr = anyAttr.ToArray();
            return link;
        }
    }
}
