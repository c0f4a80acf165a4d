/*
 * Log record for the summation fact of a calculation: its rounded value, the calculated total,
 * which may be null, and the contributing items. The constructor fills Concept, Context and the
 * contributor list with empty objects so callers can populate them without null checks.
 */
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Utilities
{
    public class LogCalculationsSummationItemInfo : LogFactInfo
    {
        public double roundedValue { get; set; }
        public double? calculatedValue { get; set; }
        public List<LogCalculationsContributionItemInfo> contrubutors { get; set; }
        
        public LogCalculationsSummationItemInfo()
            : base()
        {
            this.Concept = new LogConceptData();
            this.Context = new LogContextData();
            this.contrubutors = new List<LogCalculationsContributionItemInfo>();
        }
    }
}
