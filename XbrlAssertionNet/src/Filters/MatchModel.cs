/*
 * Turns a match-filter resource into a working filter. The constructor stores the variable to
 * compare against, handing it to SetVariable with the taxonomy's namespace manager, and keeps the
 * resource's matchAny flag. CreateFilter chooses the concrete filter by the resource's runtime
 * class and gives it the same taxonomy, resource, arc, link and parent; only the dimension case
 * casts the resource to its own type.
 */
#region Using directives


using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

/// <summary>
/// Base class for match filters. It records the variable to compare against and the matchAny flag
/// from the resource.
/// </summary>
public abstract class MatchModel : VariableDependentFilter
{
    /// <summary>
    /// Set once in the constructor and never changed afterwards.
    /// </summary>
    private bool matchAny;

    public MatchModel(ITaxonomyXBRL taxonomy,
        matchmodel filterResource, Resource resource, Arc arc, Link link,
        AspectCoverAspectEnum aspectCovered, IParentChild parent)
            : base(taxonomy, resource, arc, link, aspectCovered, parent)
    {
        this.SetVariable(filterResource.variable, taxonomy.NamespaceManager);

        this.matchAny = filterResource.matchAny;
    }


    public bool IsMatchAny
    {
        get
        {
            return this.matchAny;
        }
    }

    /// <summary>
    /// Picks the match filter by the element's class; any other match element throws
    /// ArgumentException.
    /// </summary>
    public static Filter CreateFilter(ITaxonomyXBRL taxonomy, matchmodel filterResource, Resource resource, Arc arc,
        Link link, IParentChild parent)
    {
        // Cases are type patterns checked from top to bottom, so the first class that fits wins;
        // any resource class not listed reaches the discard and throws an ArgumentException
        // without a message.
        return filterResource switch
        {
            matchConcept => new MatchConcept(taxonomy, filterResource, resource, arc, link, parent),
            matchPeriod => new MatchPeriod(taxonomy, filterResource, resource, arc, link, parent),
            matchUnit => new MatchUnit(taxonomy, filterResource, resource, arc, link, parent),
            matchEntityIdentifier => new MatchEntityIdentifier(taxonomy, filterResource, resource, arc, link, parent),
            matchSegment => new MatchSegment(taxonomy, filterResource, resource, arc, link, parent),
            matchScenario => new MatchScenario(taxonomy, filterResource, resource, arc, link, parent),
            matchDimension => new MatchDimension(taxonomy, (matchDimension)filterResource, resource, arc, link, parent),
            _ => throw new ArgumentException()
        };
    }

}
