namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

/// <summary>
/// Empty aspects.
/// </summary>
public class FactEmptyAspects : FactAspects
{
    /// <summary>
    /// Empty aspects instance.
    /// </summary>
    private static readonly FactEmptyAspects instance = new FactEmptyAspects(new HashSet<FactAspect>());

    /// <summary>
    /// Private so that getInstance is the only way to obtain the one shared empty set.
    /// </summary>
    private FactEmptyAspects(ISet<FactAspect> aspects) : base(aspects)
    {
    }

    /// <summary>
    /// Gets empty aspects instance.
    /// </summary>
    /// <returns></returns>
    public static FactEmptyAspects getInstance()
    {
        return instance;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        // Reference equality; only the singleton equals itself.
        return this == obj;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Fixed hash that keeps this set apart from the fallback set's -2.
        return -1;
    }
}
