/*
 * Extends aspect cover with separate lists of dimensions to include and exclude.
 */
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public interface IDimensionsCoverFilter : IAspectCoverFilter
	{
        List<string> AspectExcludeDimension { get; }
        List<string> AspectIncludeDimension { get; }
	}
}
