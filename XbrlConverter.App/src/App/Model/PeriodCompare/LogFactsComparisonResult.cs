using System;
using System.Xml;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Instance;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.App.Model.PeriodCompare
{
    /// <summary>
    /// One row of the period comparison log: a fact of the report and its values in the compared
    /// periods, Value[0] being the current report.
    /// </summary>
    public class LogFactsComparisonResult
    {
        public Fact baseFact;
        public Fact currentReportFact;

        public LogFactsComparisonResult(int periodsCount, Fact baseFact, XmlNamespaceManager namespaces, Fact currentReportFact)
        {
            this.baseFact = baseFact;
            this.currentReportFact = currentReportFact;
            Value = new LogPeriodFactValue[periodsCount];
            for (int i = 0; i < periodsCount; i++)
            {
                Value[i] = new LogPeriodFactValue();
            }

            // Metric is written "prefix:local"; a name without its namespace takes it from the prefix.
            string[] name = baseFact.Metric.Name.Split(':');
            Сoncept = new LogConceptData
            {
                ConceptName = name[name.Length - 1],
                ConceptNamespace = !string.IsNullOrEmpty(baseFact.Metric.Namespace) || name.Length < 2
                    ? baseFact.Metric.Namespace
                    : namespaces?.LookupNamespace(name[0])
            };

            Сontext = new LogContextData { ContextRefName = baseFact.Context.Id };
            var period = new LogPeriodFactValue();
            period.LoadData(baseFact);
            Сontext.FirstDate = period.FirstDate;
            Сontext.SecondDate = period.SecondDate;
            foreach (DimensionMember member in Utility.GetMembersFromContext(baseFact.Context))
            {
                var axis = new LogContextDimensionData();
                axis.AxisConcept.ConceptName = member.DimensionQname.Name;
                axis.AxisConcept.ConceptNamespace = member.DimensionQname.Namespace;
                if (member is DimensionExplicitMember explicitMember)
                {
                    axis.AxisType = "explicitMember";
                    axis.AxisCoordinate.ConceptName = explicitMember.Qname.Name;
                    axis.AxisCoordinate.ConceptNamespace = explicitMember.Qname.Namespace;
                }
                else
                {
                    axis.AxisType = "typedMember";
                    axis.AxisCoordinate.Label = ((DimensionTypedMember)member).Name;
                }
                Сontext.ContextAxis.Add(axis);
            }
        }

        public LogConceptData Сoncept { get; }

        public LogContextData Сontext { get; }

        public string LabelRole { get; set; }

        public LogPeriodFactValue[] Value { get; }
    }

    /// <summary>
    /// The value of a fact in one compared period and the dates of its context; empty when the
    /// period has no such fact.
    /// </summary>
    public class LogPeriodFactValue
    {
        public string Value { get; private set; }

        public DateTime? FirstDate { get; private set; }

        public DateTime? SecondDate { get; private set; }

        public void LoadData(Fact fact)
        {
            if (fact == null)
            {
                return;
            }
            Value = fact.Value;
            var period = fact.Context.Period;
            if (period.Instant != DateTime.MinValue)
            {
                FirstDate = period.Instant;
            }
            else
            {
                FirstDate = period.StartDate;
                SecondDate = period.EndDate;
            }
        }
    }

    /// <summary>
    /// A compared period of the log.
    /// </summary>
    public class LogPeriodData
    {
        public string Label { get; set; }
    }
}
