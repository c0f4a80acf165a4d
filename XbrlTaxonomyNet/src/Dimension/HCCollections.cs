/*
 * Keeps hypercubes grouped by the link they were read from, and hands out one shared instance per
 * link, concept and kind. GetHC first searches the link's list. Only on a miss does it build a
 * Hypercube or ExclusionHypercube, whose constructor reads its dimensions, and then it files the
 * new cube under the link.
 */
namespace XbrlTaxonomyNet.Dimension;
public class HCCollections
{
    private Dictionary<Link, List<HypercubeBase>> _hypercubesByLink = new Dictionary<Link, List<HypercubeBase>>();
    public Dictionary<Link, List<HypercubeBase>> HypercubesByLink => _hypercubesByLink;

    public void AddHypercube(Link link, HypercubeBase hc)
    {
        List<HypercubeBase> lhpc = null;
        if(!HypercubesByLink.TryGetValue(link, out lhpc))
        {
            lhpc = new List<HypercubeBase>();
            HypercubesByLink.Add(link, lhpc);
        }

        // Duplicates are judged by List.Contains, so adding the same cube twice for one link keeps
        // one entry.
        if (!lhpc.Contains(hc))
        {
            lhpc.Add(hc);
        }
    }

    public HypercubeBase GetHC(ITaxonomyXBRL taxonomy,
        DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers,
        Link link, IConcept hcConcept, bool isExclusion = false, bool closed=true)
    {
        if(_hypercubesByLink.TryGetValue(link, out List<HypercubeBase>? lhc))
        {
            // The closed flag takes no part in the match, so a later call with another closed
            // value gets the cube built by the first call.
            var fhc = lhc.FirstOrDefault(p => p.HCConcept == hcConcept && (p is ExclusionHypercube) == isExclusion);
            if (fhc != null)
            {
                return fhc;
            }
        }

        HypercubeBase thc = null;
        if (isExclusion)
        {
            // Exclusion cubes are built with the closed value the caller passes.
            thc = new ExclusionHypercube(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed);
        }
        else
        {
            thc = new Hypercube(taxonomy, dimensionMembers, defaultMembers, link, hcConcept, closed);
        }

        List<HypercubeBase> lhpc = null;
        if (!HypercubesByLink.TryGetValue(link, out lhpc))
        {
            lhpc = new List<HypercubeBase>();
            HypercubesByLink.Add(link, lhpc);
        }
        lhpc.Add(thc);

        return thc;
    }

    public void Clear()
    {
        HypercubesByLink.Clear();
    }
}
