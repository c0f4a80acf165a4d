/*
 * Fills the fields resources share: type is always resource, and role, title and label come from
 * xlink attributes, each null when absent. Reading them does not move the reader.
 */
using System.Xml;

namespace XbrlTaxonomyNet.XML.Deserializers
{
    public class ResourceTypeXlinkDeserializer
    {
        public const string NAMESPACE_URI = "http://www.w3.org/1999/xlink";
        public void Deserialize(XmlReader reader, XbrlTaxonomyNet.XML.www_w3_org_1999_xlink.resourceTypeXlink resource)
        {
            resource.type = XbrlTaxonomyNet.XML.www_w3_org_1999_xlink.typeType.resource;
            resource.role = reader.GetAttribute("role", NAMESPACE_URI);
            resource.title = reader.GetAttribute("title", NAMESPACE_URI);
            resource.label = reader.GetAttribute("label", NAMESPACE_URI);
        }
    }
}
