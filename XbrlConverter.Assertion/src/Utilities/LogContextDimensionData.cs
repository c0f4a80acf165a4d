/*
 * Serializable log record of one context dimension: its group, its axis type, and the axis concept
 * and coordinate. The constructor creates the concept and coordinate empty so callers can fill
 * them directly.
 */
using System;

namespace XbrlConverter.Assertion.Utilities
{
    [Serializable]
    public class LogContextDimensionData
    {
        public string DimensionGroup { get; set; }

        public string AxisType { get; set; } //explicit, typed

        public LogConceptData AxisConcept { get; set; }
        public LogConceptData AxisCoordinate { get; set; }

        public LogContextDimensionData()
            : base()
        {
            AxisConcept = new LogConceptData();
            AxisCoordinate = new LogConceptData();
        }
    }
}
