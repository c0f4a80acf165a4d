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

}
