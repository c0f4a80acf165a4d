namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

/// <summary>
/// Aspect of an explicit dimension.
/// </summary>
public class FactAspectExplicitDimension : FactAspectDimension
{
    private readonly string member;

    /// <summary>
    /// Member.
    /// </summary>
    public string Member => member;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="dimension"></param>
    /// <param name="member"></param>
    public FactAspectExplicitDimension(string dimension, string member) : base(dimension)
    {
        this.member = member;
    }

    /// <summary>
    /// Equals
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object? obj)
    {
        // The type, the dimension name and the member must all match; a typed dimension of the
        // same name never counts as equal.
        if (obj is FactAspectExplicitDimension target)
        {
            return base.Equals(obj) && 
                   Member == target.Member;
        }
        return false;
    }

    /// <summary>
    /// GetHashCode.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // Combines the dimension hash from the base class with the member, in line with Equals.
        return HashCode.Combine(base.GetHashCode(), Member);
    }
}
