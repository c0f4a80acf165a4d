/*
 * Log record for one contributing fact of a calculation, holding its weight and its rounded value,
 * which may be null; Concept and Context start as empty objects.
 */
namespace XbrlConverter.Assertion.Utilities
{
    public class LogCalculationsContributionItemInfo : LogFactInfo
    {
        public double? roundedValue { get; set; }   
        public double weight { get; set; }

        public LogCalculationsContributionItemInfo()
            : base()
        {
            this.Concept = new LogConceptData();
            this.Context = new LogContextData();
        }
    }
}
