/*
 * Parses an instant period into a single date from its first instant child, and compares and
 * hashes by that date alone.
 */
using System;
using System.Globalization;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public sealed class PeriodInstant : Period
    {
        public PeriodInstant(XdmNode xdmNode) : base(xdmNode)
        {
            DateTime? date = null;

            foreach (XdmNode xdmNode1 in xdmNode.EnumerableOverAxis(XdmAxis.Child))
            {
                if (InstantQName.Equals(xdmNode1.NodeName))
                {
                    string dateString = xdmNode1.StringValue.Trim();
                    // Follows the same exact yyyy-MM-dd rule as PeriodDuration: a time part makes
                    // ParseExact throw FormatException.
                    date = DateTime.ParseExact(dateString, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                }
            }

            // A period node without an instant child is rejected with ArgumentException.
            if (date == null)
            {
                throw new ArgumentException("PeriodInstant requires an <instant> child element.");
            }

            Instant = date.Value;
        }

        public DateTime Instant { get; }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            if (!(obj is PeriodInstant that)) return false;
            return Instant.Equals(that.Instant);
        }

        public override int GetHashCode()
        {
            return Instant.GetHashCode();
        }
    }
}
