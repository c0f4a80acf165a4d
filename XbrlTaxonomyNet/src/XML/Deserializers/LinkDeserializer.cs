/*
 * Fills the fields every extended link shares: type is always extended, and role and title come
 * from xlink attributes, null when absent; the reader does not move.
 */
using System.Xml;

namespace XbrlTaxonomyNet.XML.Deserializers
{
    public class LinkDeserializer
    {
        public const string NAMESPACE_URI = "http://www.w3.org/1999/xlink";
        public void Deserialize(XmlReader reader, XbrlTaxonomyNet.XML.www_w3_org_1999_xlink.extended link)
        {
            link.type = XbrlTaxonomyNet.XML.www_w3_org_1999_xlink.typeType.extended;
            link.role = reader.GetAttribute("role", NAMESPACE_URI);
            link.title = reader.GetAttribute("title", NAMESPACE_URI);
        }
    }
}
