/*
 * Models one hypercube read from a definition link and tests a set of dimension members against
 * it. The constructor stores the link and concept, then follows hypercube-dimension arcs to build
 * one HypercubeDimension per dimension. Each dimension is reached in the cube's own link, or in
 * the first definition link of the arc's targetRole that holds it. CheckHC then matches the
 * supplied members to those dimensions and falls back to default members for dimensions left
 * uncovered.
 */
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class HypercubeBase
{
    private ITaxonomyXBRL _taxonomy;
    private Dictionary<XmlQualifiedName, HypercubeDimension>? _hypercubeDimensions;

    public IConcept HCConcept { get; set; }
    public Link Link { get; set; }
    public Dictionary<XmlQualifiedName, HypercubeDimension> HypercubeDimensions
    {
        get { return _hypercubeDimensions ?? (_hypercubeDimensions = new Dictionary<XmlQualifiedName, HypercubeDimension>()); }
    }
    public bool Closed { get; set; } = true;

    protected HypercubeBase(ITaxonomyXBRL taxonomy, 
        DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers,
        Link link, IConcept hcConcept, bool closed)
    {
        _taxonomy = taxonomy;
        HCConcept = hcConcept;
        Link = link;
        Closed = closed;
        ReadDimensions(dimensionMembers, defaultMembers, link, hcConcept);
    }

    public void AddDimension(HypercubeDimension hcd)
    {
        // Dictionary.Add throws when a dimension with the same qualified name is already present,
        // for instance when two hypercube-dimension arcs point at one dimension.
        HypercubeDimensions.Add(hcd.Qname, hcd);
    }

    public virtual bool CheckHC(IList<DimensionMember> members)
    {
        // A working copy: each dimension is struck off as it is covered, so what remains after the
        // loop is the set of dimensions the members left unfilled.
        Dictionary<XmlQualifiedName, HypercubeDimension> hd = new Dictionary<XmlQualifiedName, HypercubeDimension>(HypercubeDimensions);

        foreach (var m in members)
        {
            HypercubeDimension chd;
            // Lookups go to the full dictionary, so a second member for an already covered
            // dimension is still checked, and removing its key again is harmless.
            if(HypercubeDimensions.TryGetValue(m.DimensionQname, out chd))
            {
                if (!chd.CheckMember(m))
                {
                    return false;
                }
                hd.Remove(m.DimensionQname);
            }
            else if(Closed)
            {
                // A member of a dimension the cube lacks fails only a closed cube; an open cube
                // ignores it.
                return false;
            }
        }

        if(hd.Any())
        {
            // Example: a cube has dimensions A (explicit, with a usable default) and B (typed),
            // and the members hold only a B member. B passes in the loop and A passes here through
            // its default, so the result is true. With no members at all, B is reached here and
            // fails, because a typed dimension has no default.
            foreach(var m in hd.Values.ToArray())
            {
                if(!(m is HypercubeExplicitDimension))
                {
                    return false;
                }

                // Passing null asks the dimension to accept its default member in place of a
                // supplied one.
                if(!m.CheckMember(null))
                {
                    return false;
                }
                hd.Remove(m.Qname);
            }
        }

        if(hd.Any())
        {
            return false;
        }

        return true;
    }

    private void ReadDimensions(DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers, Link link, IConcept hcConcept)
    {
        var lh = _taxonomy.GetLocatorByHref(link, hcConcept.href);
        foreach (var l in lh)
        {
            var lp = _taxonomy.GetArcByStartLabel(link, l.label);
            if (lp != null)
            {
                // The link's arcs are gathered in parallel; the dimensions keep the arcs' order.
                foreach (var p in lp.OrderBy(arc => arc.order))
                {
                    if (p is DefinitionArc dp)
                    {
                        if (dp.arcrole == "http://xbrl.org/int/dim/arcrole/hypercube-dimension")
                        {
                            Concept concept = _taxonomy.GetElementByLabel(link, dp.to).FirstOrDefault() as Concept;
                            if (concept != null)
                            {
                                if (!String.IsNullOrEmpty(dp.targetRole))
                                {
                                    HypercubeDimension hcd = null;
                                    var links = _taxonomy.GetTaxonomyLinkByRole(dp.targetRole).Where(p => p.link is definitionLink);
                                    foreach (var link1 in links)
                                    {
                                        var l1 = _taxonomy.GetLocatorByHref(link1, concept.href);
                                        if (l1 != null && l1.Any())
                                        {
                                            hcd = HypercubeDimension.CreateHypercubeDimension(_taxonomy, dimensionMembers, 
                                                defaultMembers, link1, concept, dp.contextElementType);
                                            break;
                                        }
                                    }

                                    // Only the first link of the role holding a locator for the
                                    // dimension is used; if there is none, an exception is thrown
                                    // rather than the arc being skipped.
                                    if (hcd == null)
                                    {
                                        throw new Exception("Не найден элемент для концепта " + concept.Name + " для targetRole = " + dp.targetRole);
                                    }
                                    AddDimension(hcd);
                                }
                                else
                                {
                                    HypercubeDimension hcd = HypercubeDimension.CreateHypercubeDimension(_taxonomy, dimensionMembers,
                                        defaultMembers, link, concept, dp.contextElementType);
                                    AddDimension(hcd);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
