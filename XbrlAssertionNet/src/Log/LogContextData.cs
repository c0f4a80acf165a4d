/*
 * Turns an instance context into log-ready data: its id, its period dates and its dimension
 * members, each resolved to labels through the taxonomy. The constructor does all lookups once.
 * ToString, GetPeriodDescription and GetDimensionsDescription then only format the stored values,
 * writing dates as day.month.year and giving one "dimension: member" line per axis.
 */
using System.Text;
using XbrlAssertionNet.Instance;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet.Log
{
    public class LogContextData
    {
        private readonly DateTime? startDate;
        private readonly DateTime? endDate;
        private readonly DateTime? instantDate;
        public string ContextRef { get; }

        public DateTime? StartDate { get { return startDate; } }
        public DateTime? EndDate { get { return endDate; } }
        public DateTime? InstantDate { get { return instantDate; } }

        public SegmentScenarioEnum SegmentScenarioGroup { get; }
        public IReadOnlyList<LogContextDimensionData> ContextAxis { get; }

        public LogContextData(Context context, ITaxonomyXBRL taxonomyXBRL)
        {
            ContextRef = context.Id;
            // An instant period fills only instantDate and a duration fills only start and end;
            // any other period type leaves all three null, and the texts below are then empty.
            if (context.Period is PeriodInstant periodInstant)
            {
                startDate = null;
                endDate = null;
                instantDate = periodInstant.Instant;
            }
            else if (context.Period is PeriodDuration periodDuration)
            {
                startDate = periodDuration.StartDate;
                endDate = periodDuration.EndDate;
                instantDate = null;
            }

            var contextAxisList = new List<LogContextDimensionData>();

            // Scenario dimensions take precedence: when a scenario exists, segment members are not
            // read at all. With neither, the list stays empty and SegmentScenarioGroup keeps its
            // default SCENARIO.
            if (context.Scenario != null)
            {
                SegmentScenarioGroup = SegmentScenarioEnum.SCENARIO;

                foreach (DimensionMember dimensionMember in context.Scenario.Members)
                {
                    contextAxisList.Add(new LogContextDimensionData(dimensionMember, taxonomyXBRL));
                }

            }
            else if (context.Entity != null && context.Entity.Segment != null)
            {
                SegmentScenarioGroup = SegmentScenarioEnum.SEGMENT;

                foreach (DimensionMember dimensionMember in context.Entity.Segment.Members)
                {
                    contextAxisList.Add(new LogContextDimensionData(dimensionMember, taxonomyXBRL));
                }
            }

            // Wrapped read-only so callers cannot change the axis list after construction.
            ContextAxis = contextAxisList.AsReadOnly();
        }

        public override String ToString()
        {
            String dateFormatString = "dd.MM.yyyy";
            String description = "";
            // A duration missing either date falls to the instant branch, which is null for
            // durations, so the description stays empty.
            if (StartDate.HasValue && EndDate.HasValue)
            {
                // A duration gets the Russian "for the period" prefix before both dates joined by
                // a hyphen; an instant gets the "as of" prefix before its one date.
                description = "За период " + StartDate.Value.ToString(dateFormatString) + "-" + EndDate.Value.ToString(dateFormatString);
            }
            else if (InstantDate.HasValue)
            {
                description = "На " + InstantDate.Value.ToString(dateFormatString);
            }

            if (ContextAxis != null && ContextAxis.Any())
            {
                // Dimension lines follow on a new line, and since each of them ends with a
                // newline, the whole result then ends with one too.
                return description + Environment.NewLine + GetDimensionsDescription();
            }
            return description;
        }

        /// <summary>
        /// The same dates as ToString, without prefix or dimensions; empty when no period was
        /// recorded.
        /// </summary>
        public string GetPeriodDescription()
        {
            String dateFormatString = "dd.MM.yyyy";
            String period = "";
            if (StartDate.HasValue && EndDate.HasValue)
            {
                period = StartDate.Value.ToString(dateFormatString) + "-" + EndDate.Value.ToString(dateFormatString);
            }
            else if (InstantDate.HasValue)
            {
                period = InstantDate.Value.ToString(dateFormatString);
            }

            return period;
        }

        public string GetDimensionsDescription()
        {
            var sbDimensionsDescription = new StringBuilder();
            if (ContextAxis != null && ContextAxis.Any())
            {

                foreach (LogContextDimensionData logContextDimensionData in ContextAxis)
                {
                    // Uses the label when it is non-empty and the local name otherwise; for a
                    // typed member with a value, the label is that value.
                    string dimension = !string.IsNullOrEmpty(logContextDimensionData.AxisConcept.Label) ? logContextDimensionData.AxisConcept.Label : logContextDimensionData.AxisConcept.ConceptName;
                    string member = !string.IsNullOrEmpty(logContextDimensionData.AxisCoordinate.Label) ? logContextDimensionData.AxisCoordinate.Label : logContextDimensionData.AxisCoordinate.ConceptName;
                    sbDimensionsDescription.AppendLine($"{dimension}: {member}");
                }

                return sbDimensionsDescription.ToString();
            }
            return "";
        }
    }
}
