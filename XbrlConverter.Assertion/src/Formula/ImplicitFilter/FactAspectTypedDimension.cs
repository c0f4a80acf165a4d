namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

/// <summary>
/// Aspect of an typed dimension.
/// </summary>
public class FactAspectTypedDimension : FactAspectDimension
{
    private readonly string value;

    /// <summary>
    /// Value.
    /// </summary>
    public string Value => value;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="dimension"></param>
    /// <param name="value"></param>
    public FactAspectTypedDimension(string dimension, string value) : base(dimension)
    {
        this.value = value;
    }

    /// <summary>
    /// Equals
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object? obj)
    {
        // Type, dimension name and typed value must all match; an explicit dimension with the same
        // name never equals this.
        if (obj is FactAspectTypedDimension target)
        {
            return base.Equals(obj) && 
                   Value == target.Value;
        }
        return false;
    }

    /// <summary>
    /// GetHashCode
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // Combines the dimension hash from the base class with the value, in line with Equals.
        return HashCode.Combine(base.GetHashCode(), Value);
    }
}
