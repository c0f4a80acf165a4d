/*
 * Represents one typed dimension of a fact as an aspect value: two instances are equal when the
 * base dimension comparison and the stored value both match, with two null values counting as
 * equal.
 */
using System.Xml;

namespace XbrlAssertionNet.ImplicitFilter;

public class FactAspectTypedDimension : FactAspectDimension
{
    private readonly string? value;

    public FactAspectTypedDimension(XmlQualifiedName dimension, string? value) : base(dimension)
    {
        this.value = value;
    }

    public override bool Equals(object? o)
    {
        if (this == o) return true;
        if (o == null || GetType() != o.GetType()) return false;
        if (!base.Equals(o)) return false;
        var that = (FactAspectTypedDimension)o;
        return Equals(value, that.value);
    }

    public override int GetHashCode()
    {
        var result = base.GetHashCode();
        result = 31 * result + (value != null ? value.GetHashCode() : 0);
        return result;
    }
}
