/*
 * Extends a context row with lazily parsed views of its text. Period is split on commas into at
 * most two nullable dates. The Scenario and Segment strings are turned into objects by static
 * factories that also receive the schema string given at construction. Each result is computed on
 * first read and then cached. One constructor copies all six columns from a plain row; the other
 * starts with empty columns.
 */
using System;
using System.Linq;
using XbrlConverter.Instance;

namespace XbrlConverter.Model
{
    public class XbrlCsvContextParsed : XbrlCsvContext
    {
        /// <summary>
        /// Passed unchanged to the Scenario and Segment factories; it is set only by the
        /// constructors.
        /// </summary>
        private string xmlSchema;

        /// <summary>
        /// Copies the six CSV columns one by one, so later edits to the source row do not reach
        /// this object.
        /// </summary>
        public XbrlCsvContextParsed(XbrlCsvContext context, string xmlSchema)
        {
            ContextID = context.ContextID;
            Period = context.Period;
            Scheme = context.Scheme;
            Identifier = context.Identifier;
            Segment = context.Segment;
            Scenario = context.Scenario;
            this.xmlSchema = xmlSchema;
        }
        public XbrlCsvContextParsed(string xmlSchema)
        {
            this.xmlSchema = xmlSchema;
        }

        /// <summary>
        /// Set only by the Date1 and Date2 setters. Once either date is parsed, later reads skip
        /// parsing even if Period changes. An empty Period leaves the flag false, so each read just
        /// re-checks the empty string.
        /// </summary>
        private bool isParsedPeriod;

        private void ParsePeriod()
        {
            if (isParsedPeriod == false && !string.IsNullOrEmpty(Period))
            {
                // With one comma the text yields two parts, which become Date1 and Date2. Without
                // a comma there is one part, so only Date1 is set and Date2 stays null. Any parts
                // after the second are ignored.
                var spp = Period.Split(',');
                if (spp.Count() > 0)
                {
                    // Convert.ToDateTime uses the current culture and throws FormatException on
                    // text it cannot read, so a bad Period surfaces on the first read of either
                    // date.
                    Date1 = Convert.ToDateTime(spp[0]);
                }
                if (spp.Count() > 1)
                {
                    Date2 = Convert.ToDateTime(spp[1]);
                }
            }
        }
        DateTime? date1 = null;
        public DateTime? Date1
        {
            get { ParsePeriod(); return date1; }
            private set { isParsedPeriod = true; date1 = value; }
        }
        DateTime? date2 = null;
        public DateTime? Date2
        {
            get { ParsePeriod(); return date2; }
            private set { isParsedPeriod = true; date2 = value; }
        }

        Scenario scenarioObj = null;
        public Scenario ScenarioObj
        {
            get
            {
                // The result is cached after the first build. A null or empty Scenario returns
                // null without calling the factory, and if the factory returns null it is called
                // again on the next read.
                if (!string.IsNullOrEmpty(Scenario) && scenarioObj == null)
                {
                    scenarioObj = XbrlConverter.Instance.Scenario.GetObj(Scenario, xmlSchema);
                }
                return scenarioObj;
            }
        }

        Segment segmentObj = null;
        public Segment SegmentObj
        {
            get
            {
                if (!string.IsNullOrEmpty(Segment) && segmentObj == null)
                {
                    // Same caching rule as ScenarioObj, here using the lower-case getObj factory
                    // on Segment.
                    segmentObj = XbrlConverter.Instance.Segment.getObj(Segment, xmlSchema);
                }
                return segmentObj;
            }
        }
    }
}
