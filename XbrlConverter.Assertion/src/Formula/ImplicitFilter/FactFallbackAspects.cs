namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

/// <summary>
/// Fallback aspects.
/// </summary>
public class FactFallbackAspects : FactAspects
{
    /// <summary>
    /// Fallback aspects instance.
    /// </summary>
    private static readonly FactFallbackAspects instance = new FactFallbackAspects(new HashSet<FactAspect>());

    /// <summary>
    /// Private so that getInstance hands out the single shared fallback marker.
    /// </summary>
    private FactFallbackAspects(ISet<FactAspect> aspects) : base(aspects)
    {
    }

    /// <summary>
    /// Gets fallback aspects instance.
    /// </summary>
    /// <returns></returns>
    public static FactFallbackAspects getInstance()
    {
        return instance;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        // Reference equality; the fallback marker equals only itself, never a real aspect set.
        return this == obj;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Fixed hash, distinct from the empty set's -1.
        return -2;
    }
}
