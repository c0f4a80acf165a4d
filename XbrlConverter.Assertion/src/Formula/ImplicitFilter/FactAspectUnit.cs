/*
 * Models the unit aspect of an XBRL fact as a value built from two things: whether the fact is
 * numeric and the id of its unit reference. It is layered on the base aspect named unit, so the
 * unit aspects of different facts can be tested for equality or stored in hash sets.
 */
using XbrlConverter.Assertion.Instance;

namespace XbrlConverter.Assertion.Formula.ImplicitFilter;

/// <summary>
/// Fact aspect unit.
/// </summary>
public class FactAspectUnit : FactAspect
{
    private readonly bool isNumeric;
    private readonly string? unitId;

    /// <summary>
    /// Is numeric.
    /// </summary>
    public bool IsNumeric => isNumeric;

    /// <summary>
    /// Unit ID.
    /// </summary>
    public string? UnitId => unitId;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fact"></param>
    public FactAspectUnit(FactItem fact) : base("unit")
    {
        isNumeric = fact.IsNumeric;
        // This is null when the fact has no unit reference, and two such facts compare equal on
        // this field.
        unitId = fact.UnitRef?.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is FactAspectUnit target)
        {
            return base.Equals(obj) && 
                   IsNumeric == target.IsNumeric &&
                   UnitId == target.UnitId;
        }
        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(base.GetHashCode(), IsNumeric, UnitId);
    }
}
