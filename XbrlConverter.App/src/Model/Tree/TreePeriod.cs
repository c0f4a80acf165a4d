/*
 * A reporting period with start and end dates, plus visibility, current and additional flags. Its
 * label and its period constraints are both built on first use and then cached. The constraints
 * describe three "period" aspect values in the XBRL instance namespace: the duration from start to
 * end, the instant at the end date, and the instant on the day before the start, tagged with the
 * period-start label role. Two periods are equal when their dates match; the flags play no part.
 * The static XmlDocument serves only as a factory for the elements, and all periods share it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model.Tree
{
    public class TreePeriod
    {
        private string label;
        private List<constrainttype> periodConstraints;
        private static XmlDocument xmlDocument = new XmlDocument();

        /// <summary>
        /// Both dates are formatted as year-month-day and joined by " - ".
        /// </summary>
        public string Label => label ?? (label = $"{StartDate:yyyy-MM-dd} - {EndDate:yyyy-MM-dd}");


        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public bool IsCurrent { get; private set; }

        public bool IsAdditional { get; private set; }
        public bool IsVisible { get; private set; }

        public TreePeriod(DateTime startDate, DateTime endDate, bool isVisible = true, bool isCurrent = false, bool isAdditional = false)
        {
            StartDate = startDate;
            EndDate = endDate;
            IsVisible = isVisible;
            IsCurrent = isCurrent;
            IsAdditional = isAdditional;
        }


        /// <summary>
        /// The list is built once, so the cached list reflects the dates set in the constructor.
        /// </summary>
        public List<constrainttype> PeriodConstraints => periodConstraints ?? (periodConstraints = GetPeriodConstraints());

        private List<constrainttype> GetPeriodConstraints()
        {
            List<constrainttype> constraints = new List<constrainttype>();
            constrainttype periodFor = new constrainttype()
            {
                aspect = "period",
                value = new valuetype() { },
            };
            XmlElement periodStart = xmlDocument.CreateElement("startDate", "http://www.xbrl.org/2003/instance");
            periodStart.AppendChild(xmlDocument.CreateTextNode($"{StartDate:yyyy-MM-dd}"));
            XmlElement periodEnd = xmlDocument.CreateElement("endDate", "http://www.xbrl.org/2003/instance");
            periodEnd.AppendChild(xmlDocument.CreateTextNode($"{EndDate:yyyy-MM-dd}"));
            periodFor.value.Any = new[] { periodStart, periodEnd };
            constraints.Add(periodFor);

            // Instant value for a fact reported at the period's end date.
            constrainttype PeriodAtEndDate = new constrainttype()
            {
                aspect = "period",
                value = new valuetype() { },
            };
            XmlElement instant = xmlDocument.CreateElement("instant", "http://www.xbrl.org/2003/instance");
            instant.AppendChild(xmlDocument.CreateTextNode($"{EndDate:yyyy-MM-dd}"));
            PeriodAtEndDate.value.Any = new[] { instant };
            constraints.Add(PeriodAtEndDate);

            // Opening balance: the instant one day before the start date, so a period that starts
            // on the first of a month gives the last day of the previous month.
            constrainttype PeriodAtStartDate = new constrainttype()
            {
                aspect = "period",
                value = new valuetype() { },
                tag = "http://www.xbrl.org/2003/role/periodStartLabel",
            };
            XmlElement instancePeriodStototo = xmlDocument.CreateElement("instant", "http://www.xbrl.org/2003/instance");
            instancePeriodStototo.AppendChild(xmlDocument.CreateTextNode($"{StartDate.AddDays(-1):yyyy-MM-dd}"));
            PeriodAtStartDate.value.Any = new[] { instancePeriodStototo };
            constraints.Add(PeriodAtStartDate);
            return constraints;
        }

        /// <summary>
        /// Only the two dates are compared, so periods that differ only in their flags are treated
        /// as the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TreePeriod period &&
                   StartDate == period.StartDate &&
                   EndDate == period.EndDate;
        }

        /// <summary>
        /// Combines the same two dates that Equals compares, so equal periods produce equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1134829439;
            hashCode = hashCode * -1521134295 + StartDate.GetHashCode();
            hashCode = hashCode * -1521134295 + EndDate.GetHashCode();
            return hashCode;
        }
    }
}
