/*
 * Describes a taxonomy schema: its concept list, lookups by id, by name or by namespace plus name,
 * and its XmlSchema and XmlSchemaSet.
 */
using System.Xml.Schema;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Taxonomy
{
    public interface ITaxonomySchema
    {
        IndexedList<Concept> Concepts { get; }

        Concept GetConceptByID(string id);

        Concept GetConceptByName(string name);

        Concept GetConceptByName(string ns, string name);

        int GetNameHashCode(string ns, string name);

        XmlSchema XmlSchema { get; }

        XmlSchemaSet XmlSchemaSet { get; }
    }
}
