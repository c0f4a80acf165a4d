/*
 * Parses a duration period into StartDate and EndDate from its startDate and endDate children, and
 * rejects a period that lacks either. Equality and hashing use the two dates only.
 */
using System;
using System.Globalization;
using Saxon.Api;

namespace XbrlAssertionNet.Instance
{
    public sealed class PeriodDuration: Period
    {
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }

        public PeriodDuration(XdmNode xdmNode) : base(xdmNode)
        {
            CreateDuration(xdmNode);
        }

        private void CreateDuration(XdmNode xdmNode)
        {
            using (var nodeEnumerator = xdmNode.EnumerateAxis(XdmAxis.Child))
            {
                while (nodeEnumerator.MoveNext())
                {
                    XdmNode xdmNode1 = nodeEnumerator.Current;
                    QName nodeName = xdmNode1.NodeName;
                    if (StartDateQName.Equals(nodeName))
                    {
                        string startDateString = xdmNode1.StringValue.Trim();
                        // After trimming, ParseExact accepts only a bare date such as 2023-12-31;
                        // a value with a time part such as 2023-12-31T00:00:00 throws
                        // FormatException. A repeated startDate overwrites the earlier one.
                        StartDate = DateTime.ParseExact(startDateString, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    else if(EndDateQName.Equals(nodeName))
                    {
                        string endDateString = xdmNode1.StringValue.Trim();
                        EndDate = DateTime.ParseExact(endDateString, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                }
            }

            // A missing element leaves its property at default(DateTime), which this check turns
            // into ArgumentException.
            if(StartDate== default || EndDate == default)
            {
                throw new ArgumentException("PeriodDuration requires both startDate and endDate elements.");
            }
        }

        /// <summary>
        /// Only another PeriodDuration can match, and both dates must be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            if (!(obj is PeriodDuration that)) return false;
            if (StartDate.Equals(that.StartDate))
            {
                return EndDate.Equals(that.EndDate);
            }
            return false;
        }

        /// <summary>
        /// Hashes the same two dates that Equals compares, so equal durations get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int result =  0 * 31;
            result = result * 31 + StartDate.GetHashCode();
            result = result * 31 + EndDate.GetHashCode();
            return result;
        }
    }
}
