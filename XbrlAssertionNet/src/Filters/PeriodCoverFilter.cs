/*
 * Base class for period-aspect filters: it reports the period aspect as covered only when the
 * filter's cover flag is set.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet.Filters
{
    public abstract class PeriodCoverFilter : Filter, IAspectsCovered
    {
        public PeriodCoverFilter(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        { }

        /// <summary>
        /// One immutable set is shared by every instance, so callers who receive it cannot change
        /// another filter's coverage.
        /// </summary>
        private static readonly ISet<AspectCoverAspectEnum> aspectCovered = ImmutableHashSet.Create<AspectCoverAspectEnum>(AspectCoverAspectEnum.period);

        public ISet<AspectCoverAspectEnum> AspectsCovered => IsCover? aspectCovered : ImmutableHashSet<AspectCoverAspectEnum>.Empty; // if filter doesn't cover return empty
    }
}
