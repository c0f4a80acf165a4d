namespace XbrlConverter.Model
{
    /// <summary>
    /// A table role with the chosen Z headers (none for a table without a Z axis): the key of the
    /// slices already cleared of empty ones. Equal when the role and the Z selection are equal.
    /// </summary>
    public class RoleHeadersCombination : System.IEquatable<RoleHeadersCombination>
    {
        public RoleHeadersCombination(string role, AxisZHeaderCombination zHeaders = null)
        {
            Role = role;
            ZHeaders = zHeaders;
        }

        public string Role { get; }

        public AxisZHeaderCombination ZHeaders { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as RoleHeadersCombination);
        }

        public bool Equals(RoleHeadersCombination other)
        {
            return other != null && Role == other.Role && Equals(ZHeaders, other.ZHeaders);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Role, ZHeaders);
        }
    }
}
