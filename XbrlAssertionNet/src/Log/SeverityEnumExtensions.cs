/*
 * Converts an assertion-unsatisfied severity into the log severity enum through an extension
 * method, so a caller can write severity.From().
 */
using System;

namespace XbrlAssertionNet.Log
{
    public static class SeverityEnumExtensions
    {
        /// <summary>
        /// Direct one-to-one mapping. An undefined enum value throws.
        /// </summary>
        public static SeverityEnum From(this AssertionUnsatisfiedSeverityEnum severity) 
        {
            // Cases match by member name, not numeric value, so reordering either enum's members
            // leaves the mapping unchanged.
            switch (severity)
            {
                case AssertionUnsatisfiedSeverityEnum.ok:
                    return SeverityEnum.OK;
                case AssertionUnsatisfiedSeverityEnum.warning:
                    return SeverityEnum.WARNING;
                case AssertionUnsatisfiedSeverityEnum.error:
                    return SeverityEnum.ERROR;
                default: 
                    throw new ArgumentException();
            }
        }
    }
}
