/*
 * Typed dimension of a hypercube: it keeps typed members in a list and by name, but its check
 * accepts any typed member whose dimension name matches this dimension, whatever its value.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class HypercubeTypedDimension : HypercubeDimension
{
    List<DimensionMember>? _members = null;
    public List<DimensionMember> Members
    {
        get { return _members ?? (_members = new List<DimensionMember>()); }
    }

    private Dictionary<string, DimensionMember> _effectiveMembers = null;
    public Dictionary<string, DimensionMember> EffectiveMembers
    {
        get { return _effectiveMembers ?? (_effectiveMembers = new Dictionary<string, DimensionMember>()); }
    }

    public HypercubeTypedDimension(ITaxonomyXBRL taxonomy, Link link, IConcept hcdConcept, contextElementType contextElement) : base(taxonomy, link, hcdConcept, contextElement)
    {
    }

    public void AddMember(DimensionTypedMember member)
    {
        Members.Add(member);
        if (member is DimensionTypedMember dtm)
        {
            // Dictionary.Add throws when a member with the same name was already added.
            EffectiveMembers.Add(dtm.Name, dtm);
        }
    }

    public override bool CheckMember(DimensionMember? member)
    {
        // A null member fails, so a hypercube never fills a typed dimension from a default.
        if(member is DimensionTypedMember dtm)
        {
            if (dtm.DimensionQname.Equals(this.Qname))
            {
                return true;
            }
        }
        return false;
    }
}
