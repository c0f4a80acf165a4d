/*
 * Declares an internal generic class with only an empty constructor.
 */
namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

internal class ImmutableSet<T>
{
    public ImmutableSet()
    {
    }
}
