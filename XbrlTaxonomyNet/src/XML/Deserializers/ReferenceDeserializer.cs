/*
 * Reads a reference resource and its children. The base helpers first take xlink type, role, title
 * and label plus id from the start tag's attributes. The loop then walks the child nodes: each
 * part element becomes a new element holding its text, and any other child element becomes an
 * attribute of that name. It stops at the closing reference tag, leaving the reader there for the
 * caller.
 */
using System.Xml;
using System.Collections.Generic;

namespace XbrlTaxonomyNet.XML.Deserializers
{
    public class ReferenceDeserializer : ResourceTypeDeserializer, Utilities.XmlTypeDeserializer
    {
        private static XmlDocument xmlDocument = new XmlDocument();
        public object Deserialize(XmlReader reader)
        {
            var resource = new XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase.reference();
            // Taken before anything else, because an empty element has no closing tag, so the loop
            // below would read past it into the following nodes.
            bool isEmpty = reader.IsEmptyElement;
            Deserialize(reader, resource);

            List<XmlElement> parts = new List<XmlElement>();
            List<XmlAttribute> attributes = new List<XmlAttribute>();
            if (isEmpty)
            {
                resource.part = parts.ToArray();
                resource.AnyAttr = attributes.ToArray();
                return resource;
            }
            // If the input ends before a closing reference tag, the loop falls through and part
            // and AnyAttr keep whatever they held when the object was made.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if ("part".Equals(reader.LocalName))
                        {
                            XmlElement element = xmlDocument.CreateElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                            // The text content of the part is read up to its closing tag.
                            element.InnerText = reader.ReadString();
                            parts.Add(element);
                        }
                        else
                        {
                            // On an element node reader.Value is empty, so this attribute carries
                            // only the child's name and namespace.
                            XmlAttribute attribute = xmlDocument.CreateAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                            attribute.Value = reader.Value;
                            attributes.Add(attribute);
                        }
                        break;
                    // Closing part tags also arrive here and are skipped, since only the
                    // reference's own closing tag ends the read.
                    case XmlNodeType.EndElement:
                        if ("reference".Equals(reader.LocalName))
                        {
                            resource.part = parts.ToArray();
                            resource.AnyAttr = attributes.ToArray();
                            return resource;
                        }
                        break;
                }
                    
            }
            return resource;
        }
    }
}
