/*
 * Builds the dimensional model of a taxonomy: the constructor walks every arc of every definition
 * link once and fills four lazily created shared collections. The all and notAll arcs yield a
 * hypercube, found or built through HCCollections, which is attached to the source concept's
 * primary item. The dimension-default arcs record a default member per dimension. Clear empties
 * the collections, creating any not yet made.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class TaxonomyDimensions
{
    DefaultMembersCollection _defaultMembers = null;
    DimensionMembersCollection _dimensionMembers = null;
    HCCollections _hypercubes = null;
    PICollection _primaryItems = null;

    public DefaultMembersCollection DefaultMembers
    {
        get { return _defaultMembers ?? (_defaultMembers = new DefaultMembersCollection()); }
    }
    public DimensionMembersCollection DimensionMembers
    {
        get { return _dimensionMembers ?? (_dimensionMembers = new DimensionMembersCollection()); }
    }
    public HCCollections Hypercubes
    {
        get { return _hypercubes ?? (_hypercubes = new HCCollections()); }
    }
    public PICollection PrimaryItems
    {
        get { return _primaryItems ?? (_primaryItems = new PICollection()); }
    }

    public void Clear()
    {
        DefaultMembers.Clear();
        DimensionMembers.Clear();
        Hypercubes.Clear();
        PrimaryItems.Clear();
    }

    public TaxonomyDimensions(ITaxonomyXBRL taxonomy)
    {
        foreach (var link in taxonomy.Links.Where(p => p.link is definitionLink))
        {
            foreach (var le in link.Children.Where(p => p is DefinitionArc))
            {
                var da = le as DefinitionArc;
                if (da != null)
                {
                    // Other arcroles, such as hypercube-dimension or domain-member, are not
                    // handled here; the hypercube and primary item constructors reach them by
                    // following arcs.
                    if (da.arcrole == "http://xbrl.org/int/dim/arcrole/all" || da.arcrole == "http://xbrl.org/int/dim/arcrole/notAll")
                    {
                        // The arc's closed value also goes to GetHC, but it only matters for the
                        // first cube built for that link and concept.
                        bool isExclusion = da.arcrole == "http://xbrl.org/int/dim/arcrole/notAll";

                        // The from and to labels resolve to the first element with that label in
                        // this link, then to the first element at its href; pi is the primary item
                        // concept and hc the hypercube concept.
                        Locator l = taxonomy.GetElementByLabelInsideLink(link, da.from).FirstOrDefault() as Locator;
                        Locator l1 = taxonomy.GetElementByLabelInsideLink(link, da.to).FirstOrDefault() as Locator;
                        IConcept pi = taxonomy.GetElementByHref(l.href).FirstOrDefault() as IConcept;
                        IConcept hc = taxonomy.GetElementByHref(l1.href).FirstOrDefault() as IConcept;

                        // create hypercube and insert hypercube dimension etc
                        XbrlTaxonomyNet.Dimension.HypercubeBase hypercube = null;
                        if (!String.IsNullOrEmpty(da.targetRole))
                        {
                            var links = taxonomy.GetTaxonomyLinkByRole(da.targetRole).Where(p => p.link is definitionLink);
                            // The cube is read from the first link of the role that holds a
                            // locator for the hypercube concept, while the primary item stays in
                            // the current link.
                            foreach (var link1 in links)
                            {
                                var l2 = taxonomy.GetLocatorByHref(link1, hc.href);
                                if (l2 != null && l2.Any())
                                {
                                    hypercube = Hypercubes.GetHC(taxonomy, DimensionMembers, DefaultMembers, link1, hc, isExclusion, da.closed);
                                    break;
                                }
                            }

                            if (hypercube == null)
                            {
                                throw new Exception("Не найден куб для концепта " + hc.Name + " для targetRole = " + da.targetRole);
                            }
                        }
                        else
                        {
                            hypercube = Hypercubes.GetHC(taxonomy, DimensionMembers, DefaultMembers, link, hc, isExclusion, da.closed);
                        }

                        // GetPI builds the primary item's whole domain-member subtree on its first
                        // request, and AddHC ignores a cube that is already attached.
                        var pr = PrimaryItems.GetPI(taxonomy, link, pi);
                        pr.AddHC(hypercube);

                    }
                    else if (da.arcrole == "http://xbrl.org/int/dim/arcrole/dimension-default")
                    {
                        Locator l = taxonomy.GetElementByLabelInsideLink(link, da.from).FirstOrDefault() as Locator;
                        Locator l1 = taxonomy.GetElementByLabelInsideLink(link, da.to).FirstOrDefault() as Locator;
                        IConcept pi = taxonomy.GetElementByHref(l.href).FirstOrDefault() as IConcept;
                        // The arc runs from dimension to default member, so pi holds the dimension
                        // concept here.
                        IConcept dm = taxonomy.GetElementByHref(l1.href).FirstOrDefault() as IConcept;

                        // Defaults are only stored here; explicit dimensions look them up on first
                        // use, so defaults met after a hypercube was built still apply.
                        DefaultMembers.AddMember(pi.Qname, dm.Qname);
                    }
                }
            }
        }
    }
}
