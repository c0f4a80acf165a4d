/*
 * A collection whose Add and Remove report success, with string-keyed access.
 */
namespace XBRLConverter.Assertion.Utilities
{
    public interface INamedCollection<T>
    {
        bool Add(T item);
        bool Remove(T item);
        T this[string key] { get; set; }
    }
}
