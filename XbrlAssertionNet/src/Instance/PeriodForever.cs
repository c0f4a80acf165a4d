/*
 * A forever period carries no data, so all instances are equal and share the hash code 0.
 */
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public sealed class PeriodForever : Period
    {
        public PeriodForever(XdmNode xdmNode) : base(xdmNode)
        {
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            return obj is PeriodForever;
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }
}
