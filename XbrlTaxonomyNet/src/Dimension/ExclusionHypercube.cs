/*
 * Hypercube for notAll relations: it runs the same dimension check as an ordinary cube and reports
 * the opposite, so members that fit the cube make it fail.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class ExclusionHypercube : HypercubeBase
{
    public ExclusionHypercube(ITaxonomyXBRL taxonomy, 
        DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers,
        Link link, IConcept hcConcept, bool closed) : base(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed)
    {
    }

    public override bool CheckHC(IList<DimensionMember> members)
    {
        return !base.CheckHC(members);
    }
}
