/*
 * Base for unit filters: a covering filter reports the unit aspect as covered, and any other
 * filter reports an empty set. The covered set is one static immutable instance shared by all
 * filters.
 */
using System.Collections.Immutable;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet.Filters;

public abstract class UnitCoverFilter : Filter, IAspectsCovered {
    #region Constructors

    public UnitCoverFilter(ITaxonomyXBRL taxonomy, Resource resource, Arc arc, Link link,
        IParentChild parent) : base(
        taxonomy, resource, arc, link, parent) { }

    #endregion Constructors

    private static readonly ISet<AspectCoverAspectEnum> aspectCovered =
        ImmutableHashSet.Create(AspectCoverAspectEnum.unit);

    public ISet<AspectCoverAspectEnum> AspectsCovered =>
        IsCover ? aspectCovered : ImmutableHashSet<AspectCoverAspectEnum>.Empty;


}
