/*
 * Reports the list of aspects a filter covers.
 */
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public interface IAspectCoverFilter
    {
        List<string> AspectCovered { get; }
    }
}
