/*
 * Exposes the set of aspects a filter covers; because it is a set, it holds no duplicates.
 */
using System.Collections.Generic;

namespace XbrlAssertionNet.Filters;

public interface IAspectsCovered
{
    ISet<AspectCoverAspectEnum> AspectsCovered { get; }
}
