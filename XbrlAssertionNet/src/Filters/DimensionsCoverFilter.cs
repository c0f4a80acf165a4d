/*
 * Abstract base for dimension filters: each subclass states the dimensions it includes and
 * excludes, and the class reports the dimensions aspect as covered when the filter's arc sets
 * cover.
 */
using XbrlTaxonomyNet;
using System.Xml;
using System.Collections.Immutable;

namespace XbrlAssertionNet.Filters;

public abstract class DimensionsCoverFilter : Filter, IDimensionsCovered, IAspectsCovered
{
    public DimensionsCoverFilter(ITaxonomyXBRL taxonomy, XbrlTaxonomyNet.Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
    {
    }

    public abstract ISet<XmlQualifiedName> AspectExcludeDimension { get; }
    public abstract ISet<XmlQualifiedName> AspectIncludeDimension { get; }

    /// <summary>
    /// Returns the shared one-element set only when IsCover is true, and Filter's constructor sets
    /// that flag solely from a variableFilterArc.
    /// </summary>
    public ISet<AspectCoverAspectEnum> AspectsCovered => IsCover ? aspectCovered : ImmutableHashSet<AspectCoverAspectEnum>.Empty;

    private static readonly ISet<AspectCoverAspectEnum> aspectCovered = ImmutableHashSet.Create(AspectCoverAspectEnum.dimensions);

}
