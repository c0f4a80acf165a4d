/*
 * Aspects that a filter can declare as covered, exposed through IAspectsCovered.AspectsCovered.
 */
using System.Xml.Serialization;

namespace XbrlAssertionNet.Filters;

    public enum AspectCoverAspectEnum {

        all,

        concept,

        entityidentifier,

        location,

        period,

        unit,

        completesegment,

        completescenario,

        nonXDTsegment,

        nonXDTscenario,

    dimensions,
}
