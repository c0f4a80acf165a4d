/*
 * Registry of primary items built from definition links, indexed two ways: by concept across every
 * link, and by link then concept. GetPI creates an item on its first request and records it in
 * both indexes. The three CheckDimensionalyValid overloads find the items for a concept and ask
 * them to check the members; a concept with no item counts as valid.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class PICollection
{
    private Dictionary<IConcept, List<PrimaryItem>> _conceptToPiDict = new Dictionary<IConcept, List<PrimaryItem>>();
    private Dictionary<Link, Dictionary<IConcept, PrimaryItem>> _linktoPiDict = new Dictionary<Link, Dictionary<IConcept, PrimaryItem>>();

    /// <summary>
    /// Returns every item of the concept, one per link where it was read.
    /// </summary>
    public List<PrimaryItem> FindPI(IConcept concept)
    {
        List<PrimaryItem>? lpi;
        if (_conceptToPiDict.TryGetValue(concept, out lpi))
        {
            return lpi;
        }
        // Null, not an empty list, signals an unknown concept.
        return null;
    }

    public PrimaryItem FindPI(Link link, IConcept concept)
    {
        Dictionary<IConcept, PrimaryItem>? cpi;
        PrimaryItem pi;
        if (_linktoPiDict.TryGetValue(link, out cpi) && cpi.TryGetValue(concept, out pi))
        {
            return pi;
        }

        return null;
    }

    /// <summary>
    /// check dimensional validation for ANY link
    /// </summary>
    public bool CheckDimensionalyValid(IConcept concept, IList<XbrlTaxonomyNet.Dimension.DimensionMember> members)
    {
        var lpi = FindPI(concept);
        if (lpi == null)
        {
            // A concept with no primary item is under no hypercube, so any members pass.
            return true;
        }
        // Any one link's item passing is enough.
        foreach (var pi in lpi)
        {
            if (pi.CheckHC(members))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// check dimensional validation for specific link
    /// </summary>
    public bool CheckDimensionalyValid(Link link, IConcept concept, IList<DimensionMember> members)
    {
        var pi = FindPI(link, concept);
        if (pi == null)
        {
            return true;
        }

        return pi.CheckHC(members);
    }

    /// <summary>
    /// check dimensional validation for taxonomy link role
    /// </summary>
    public bool CheckDimensionalyValid(ITaxonomyXBRL taxonomy, string role, IConcept concept, IList<DimensionMember> members)
    {
        foreach(var link in taxonomy.GetTaxonomyLinkByRole(role))
        {
            // Links are tried in the order the role lookup returns them, and the first that holds
            // an item for the concept decides.
            var pi = FindPI(link, concept);
            if (pi != null)
            {
                return pi.CheckHC(members);
            }
        }
        return true;
    }

    public PrimaryItem GetPI(ITaxonomyXBRL taxonomy, Link link, IConcept concept)
    {
        Dictionary<IConcept, PrimaryItem>? dpi;
        PrimaryItem pi;
        if (_linktoPiDict.TryGetValue(link, out dpi) && dpi.TryGetValue(concept, out pi))
        {
            return pi;
        }

        // The constructor reads the item's children and calls GetPI for each, so the children are
        // created and registered before this item itself is stored below.
        PrimaryItem npi = new PrimaryItem(taxonomy, this, link, concept);

        Dictionary<IConcept, PrimaryItem>? ldi = null;
        if (!_linktoPiDict.TryGetValue(link, out ldi))
        {
            ldi = new Dictionary<IConcept, PrimaryItem>();
            _linktoPiDict.Add(link, ldi);
        }
        ldi.Add(concept, npi);

        List<PrimaryItem>? lpi = null;
        if (!_conceptToPiDict.TryGetValue(concept, out lpi))
        {
            lpi = new List<PrimaryItem>();
            _conceptToPiDict.Add(concept, lpi);
        }
        if (!lpi.Contains(npi))
        {
            lpi.Add(npi);
        }

        return npi;
    }

    public void Clear()
    {
        _conceptToPiDict.Clear();
        _linktoPiDict.Clear();
    }
}
