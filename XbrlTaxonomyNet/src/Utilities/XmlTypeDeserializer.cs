/*
 * Contract for reading one object from an XmlReader.
 */
using System.Xml;

namespace XbrlTaxonomyNet.Utilities
{
    public interface XmlTypeDeserializer
    {
        object Deserialize(XmlReader reader);
    }
}
