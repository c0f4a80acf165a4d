/*
 * Exposes integer id and name keys for indexing items.
 */
namespace XBRLConverter.Assertion.Utilities
{
    public interface IIndexable
    {
        int IdIndexable { get; }

        int NameIndexable { get; }
    }
}
