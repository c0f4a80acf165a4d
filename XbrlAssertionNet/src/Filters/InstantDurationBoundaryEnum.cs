/*
 * Names the two boundaries of a duration period: start and end.
 */
using System.Xml.Serialization;

namespace XbrlAssertionNet.Filters
{
    public enum InstantDurationBoundaryEnum {

        start,

        end,
    }
}
