using System;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// The period of a context. An instant period has Instant set; a duration has StartDate and
    /// EndDate; a value left at DateTime.MinValue is unset. With none set the period is forever.
    /// </summary>
    public class Period
    {
        public Period()
        {
        }

        public Period(DateTime instant)
        {
            Instant = instant;
        }

        public Period(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime Instant { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Period p && Instant == p.Instant && StartDate == p.StartDate && EndDate == p.EndDate;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Instant, StartDate, EndDate);
        }
    }
}
