/*
 * Base for concept filters that report the concept aspect as covered only when IsCover is set, and
 * no aspect otherwise. Subclasses supply the actual fact filtering.
 */
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2010_concept_relation_filter;

using System.Collections.Generic;
using System.Collections.Immutable;

namespace XbrlAssertionNet.Filters
{
    public abstract class ConceptCoverFilter : Filter, IAspectsCovered
    {
        /// <summary>
        /// One immutable set shared by every instance, so callers cannot alter it through the
        /// returned reference.
        /// </summary>
        private static readonly ISet<AspectCoverAspectEnum> aspectCovered = ImmutableHashSet.Create<AspectCoverAspectEnum>(AspectCoverAspectEnum.concept);

        public ConceptCoverFilter(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link, IParentChild parent)
            : base(taxonomy, resource, arc, link, parent)
        {
        }
        public ISet<AspectCoverAspectEnum> AspectsCovered { get
            {
                if (IsCover)
                {
                    return aspectCovered;
                } else
                {
                    return ImmutableHashSet<AspectCoverAspectEnum>.Empty;
                }
            } }
    }
}
