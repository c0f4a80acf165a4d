/*
 * Groups a current period, an additional current period and a bindable list of other periods; the
 * constructor creates all three, so callers can fill them in without null checks.
 */
using System.Collections.ObjectModel;

namespace XBRLConverter.Model
{
    public class ContextPeriods
    {
        public ContextPeriods()
        {
            CurrentContextPeriod = new ContextPeriod();
            CurrentAdditionalContextPeriod = new ContextPeriod();
            OtherContextPeriods = new ObservableCollection<ContextPeriod>();
        }

        public ContextPeriod CurrentContextPeriod { get; set; }

        public ContextPeriod CurrentAdditionalContextPeriod { get; set; }

        public ObservableCollection<ContextPeriod> OtherContextPeriods { get; set; }
    }
}
