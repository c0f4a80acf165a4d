/*
 * Builds a definitionLink from the reader's current element, setting its xlink type, role and
 * title through the LinkDeserializer helper.
 */
using System.Xml;

namespace XbrlTaxonomyNet.XML.Deserializers
{
    public class DefinitionLinkDeserializer : LinkDeserializer, Utilities.XmlTypeDeserializer
    {
        public object Deserialize(XmlReader reader)
        {
            var link = new XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase.definitionLink();
            Deserialize(reader, link);
            return link;
        }
    }
}
