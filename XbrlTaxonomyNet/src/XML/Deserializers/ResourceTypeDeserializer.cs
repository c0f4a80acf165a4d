/*
 * Adds the unprefixed id attribute to the xlink fields read by the base class, which runs first;
 * id is null when absent.
 */
using System.Xml;

namespace XbrlTaxonomyNet.XML.Deserializers
{
    public class ResourceTypeDeserializer : ResourceTypeXlinkDeserializer
    {
        public const string NAMESPACE_URI = "http://www.w3.org/1999/xlink";
        public void Deserialize(XmlReader reader, XbrlTaxonomyNet.XML.www_xbrl_org_2003_XLink.resourceType resource)
        {
            base.Deserialize(reader, resource);
            resource.id = reader.GetAttribute("id", "");
        }
    }
}
