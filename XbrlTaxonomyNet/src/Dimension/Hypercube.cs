/*
 * Ordinary hypercube for all relations; it adds nothing to HypercubeBase, whose constructor reads
 * the dimensions and whose check it uses as is.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class Hypercube : HypercubeBase
{
    public Hypercube(ITaxonomyXBRL taxonomy, 
        DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers,
        Link link, IConcept hcConcept, bool closed) : base(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed)
    {
    }
}
