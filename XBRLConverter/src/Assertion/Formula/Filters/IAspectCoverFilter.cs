/*
 * Exposes the list of aspect names a filter declares as covered.
 */
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Formula.Filters {
    public interface IAspectCoverFilter {
        List<string> AspectCovered { get; }
    }
}
