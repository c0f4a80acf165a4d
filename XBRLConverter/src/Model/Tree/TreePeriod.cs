/*
 * Describes a reporting period by start and end date, with flags for visible, current and
 * additional periods. It derives a display label and three table model period constraints, and
 * builds each only once. The constraints are a duration from start to end, an instant on the end
 * date, and an instant on the day before the start tagged with the period-start label role.
 * Equality and hashing use only the two dates.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using XBRLConverter.XML.xbrl_org_2014_table_model;

namespace XBRLConverter.Model.Tree
{
    public class TreePeriod
    {
        /// <summary>
        /// One static document creates the XML nodes for every period's constraints. The nodes are
        /// never appended to it.
        /// </summary>
        private static XmlDocument xmlDocument = new XmlDocument();
        private string label;
        private List<constrainttype> periodConstraints;

        public string Label
        {
            get
            {
                // Both dates are formatted as yyyy-MM-dd and joined with " - ". The text is built
                // once and cached.
                return label ?? (label = StartDate.ToString("yyyy-MM-dd") + " - " + EndDate.ToString("yyyy-MM-dd"));
            }
        }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public bool IsCurrent { get; private set; }
        public bool IsAdditional { get; private set; }
        public bool IsVisible { get; private set; }

        public TreePeriod(DateTime startDate, DateTime endDate, bool isVisible = true, bool isCurrent = false, bool isAdditional = false)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
            this.IsVisible = isVisible;
            this.IsCurrent = isCurrent;
            this.IsAdditional = isAdditional;
        }


        /// <summary>
        /// Built on first read. The dates are set only in the constructor, so the cached list stays
        /// consistent with them.
        /// </summary>
        public List<constrainttype> PeriodConstraints {
            get { return periodConstraints ?? (periodConstraints = GetPeriodConstraints()); }
        }

        private List<constrainttype> GetPeriodConstraints()
        {
            var periodDurationConstraint = new constrainttype() { aspect = "period", value = new valuetype() };

            // Created in the XBRL 2003 instance namespace, so they carry the instance names
            // startDate and endDate.
            var startDateElement = xmlDocument.CreateElement("startDate", "http://www.xbrl.org/2003/instance");
            startDateElement.AppendChild(xmlDocument.CreateTextNode(this.StartDate.ToString("yyyy-MM-dd")));

            var endDateElement = xmlDocument.CreateElement("endDate", "http://www.xbrl.org/2003/instance");
            endDateElement.AppendChild(xmlDocument.CreateTextNode(this.EndDate.ToString("yyyy-MM-dd")));

            periodDurationConstraint.value.Any = new XmlNode[] { startDateElement, endDateElement };

            var periodInstantConstraint = new constrainttype() { aspect = "period", value = new valuetype() };

            var periodInstantElement = xmlDocument.CreateElement("instant", "http://www.xbrl.org/2003/instance");
            periodInstantElement.AppendChild(xmlDocument.CreateTextNode(this.EndDate.ToString("yyyy-MM-dd")));

            periodInstantConstraint.value.Any = new XmlNode[] { periodInstantElement };

            var periodInstant2Constraint = new constrainttype() { aspect = "period", value = new valuetype(), tag = "http://www.xbrl.org/2003/role/periodStartLabel" };

            var periodInstant2Element = xmlDocument.CreateElement("instant", "http://www.xbrl.org/2003/instance");
            // The day before the start date. A period starting on the first of a month gets an
            // instant on the last day of the previous month.
            periodInstant2Element.AppendChild(xmlDocument.CreateTextNode(this.StartDate.AddDays(-1).ToString("yyyy-MM-dd")));

            periodInstant2Constraint.value.Any = new XmlNode[] { periodInstant2Element };

            return new List<constrainttype>() { periodDurationConstraint, periodInstantConstraint, periodInstant2Constraint };
        }

        public override bool Equals(object obj)
        {
            var other = obj as TreePeriod;

            return other != null && StartDate == other.StartDate && EndDate == other.EndDate;
        }

        public override int GetHashCode()
        {
            // Combines the same two dates that Equals compares, so equal periods produce equal
            // hashes.
            var hashCode = -1134829439;
            hashCode = hashCode * -1521134295 + StartDate.GetHashCode();
            hashCode = hashCode * -1521134295 + EndDate.GetHashCode();
            return hashCode;
        }
    }
}
