/*
 * Explicit dimension of a hypercube. At construction it follows dimension-domain arcs from the
 * dimension concept and gets each domain member from the shared DimensionMembersCollection, in the
 * same link or in the first definition link of the arc's targetRole that holds the domain. Each
 * domain goes into Members and, with its explicit descendants, is flattened into AllMembers and
 * indexed by qualified name in EffectiveMembers. CheckMember accepts a member, or the default when
 * given null, only if its name is in that index and the member found there is usable.
 */
using System.Xml;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;
public class HypercubeExplicitDimension : HypercubeDimension
{
    DefaultMembersCollection _defaultMembers;

    /// <summary>
    /// Set once a lookup has found no default, so the absence is remembered and GetDefaultMember is
    /// not asked again.
    /// </summary>
    bool _isEmptyDefaultMemberQname = false;
    XmlQualifiedName? _defaultMemberQname = null;
    public XmlQualifiedName? DefaultMemberQname
    {
        get
        {
            if(_isEmptyDefaultMemberQname)
            {
                return null;
            }
            if(_defaultMemberQname == null)
            {
                // Read lazily from the shared defaults collection, so dimension-default entries
                // added after this dimension was built still count, provided nothing read the
                // property earlier.
                _defaultMemberQname = _defaultMembers.GetDefaultMember(Qname);
                _isEmptyDefaultMemberQname = _defaultMemberQname == null;
            }
            return _defaultMemberQname;
        }
    }

    /// <summary>
    /// Holds only the domain members reached directly by dimension-domain arcs; descendants go to
    /// AllMembers.
    /// </summary>
    List<DimensionMember>? _members = null;
    public List<DimensionMember> Members
    {
        get { return _members ?? (_members = new List<DimensionMember>()); }
    }

    List<DimensionMember> _allMembers = null;
    public List<DimensionMember> AllMembers
    {
        get { return _allMembers ?? (_allMembers = new List<DimensionMember>()); }
    }

    /// <summary>
    /// Keyed by member qualified name; the first member object seen for a name is the one stored
    /// and later checked.
    /// </summary>
    private Dictionary<XmlQualifiedName, DimensionMember> _effectiveMembers = null;
    public Dictionary<XmlQualifiedName, DimensionMember> EffectiveMembers
    {
        get { return _effectiveMembers ?? (_effectiveMembers = new Dictionary<XmlQualifiedName, DimensionMember>()); }
    }

    public HypercubeExplicitDimension(ITaxonomyXBRL taxonomy, DimensionMembersCollection dimensionMembers, DefaultMembersCollection defaultMembers, 
        Link link, IConcept hcdConcept, contextElementType contextElement) : base(taxonomy, link, hcdConcept, contextElement)
    {
        _defaultMembers = defaultMembers;
        ReadDomains(dimensionMembers);
    }

    public void AddMember(DimensionMember member)
    {
        Members.Add(member);
        if (member is DimensionExplicitMember dem)
        {
            AddAllMember(dem);
        }
    }

    /// <summary>
    /// Recurses through child members; for a qualified name reached a second time the first
    /// member found is kept, and only a member read from another link is walked again for its
    /// own children.
    /// </summary>
    public void AddAllMember(DimensionExplicitMember member)
    {
        // When the name is new, the member joins both the index and AllMembers. When the same
        // object is met again, the walk stops there, which ends cycles through one member.
        if (!EffectiveMembers.TryAdd(member.Qname, member))
        {
            if (EffectiveMembers[member.Qname] == member)
            {
                return;
            }
        }
        else AllMembers.Add(member);
        if (member.Members.Any())
        {
            foreach (var child in member.Members)
            {
                if (child is DimensionExplicitMember cem)
                {
                    AddAllMember(cem);
                }
            }
        }
    }

    public override bool CheckMember(DimensionMember? member)
    {
        if (member == null)
        {
            DimensionMember dm;
            if(DefaultMemberQname != null)
            {
                // The default is looked up by name in the flattened set, so a default that is not
                // among this dimension's flattened members fails the check.
                if (EffectiveMembers.TryGetValue(DefaultMemberQname, out dm))
                {
                    if (dm is DimensionExplicitMember dem)
                    {
                        // Example: a default X that is present but has Usable false gives false,
                        // so a hypercube leaving this dimension unfilled rejects the members.
                        return dem.Usable;
                    }
                    return true;
                }
            }
        }
        else
        {
            if (member is DimensionExplicitMember dem)
            {
                DimensionMember edm;
                // Only the member's qualified name is compared; the member's own dimension name is
                // not looked at here.
                if (EffectiveMembers.TryGetValue(dem.Qname, out edm))
                {
                    if (edm is DimensionExplicitMember edem)
                    {
                        return edem.Usable;
                    }
                    return true;
                }
            }
        }

        return false;
    }

    private void ReadDomains(DimensionMembersCollection dimensionMembers)
    {
        var l = _taxonomy.GetLocatorByHref(Link, Concept.href);
        foreach(var p in l)
        {
            var p1s = _taxonomy.GetArcByStartLabel(Link, p.label);
            foreach (var p1 in p1s)
            {
                DefinitionArc dp = p1 as DefinitionArc;
                if (dp != null)
                {
                    if (dp.arcrole == "http://xbrl.org/int/dim/arcrole/dimension-domain")
                    {
                        // The domain is reached through the arc's to label: the first Locator with
                        // that label in this link, then the first element at its href.
                        Locator l1 = _taxonomy.GetElementByLabelInsideLink(Link, dp.to).FirstOrDefault(p => p is Locator) as Locator;
                        if (l1 != null)
                        {
                            IHrefElement he = _taxonomy.GetElementByHref(l1.href).FirstOrDefault();
                            if (he != null)
                            {
                                Concept lnk = he as Concept;
                                if (lnk != null)
                                {
                                    if(!string.IsNullOrEmpty(dp.targetRole))
                                    {
                                        XbrlTaxonomyNet.Dimension.DimensionMember dm = null;
                                        var links = _taxonomy.GetTaxonomyLinkByRole(dp.targetRole).Where(p => p.link is definitionLink);
                                        foreach (var link1 in links)
                                        {
                                            var l2 = _taxonomy.GetLocatorByHref(link1, lnk.href);
                                            if (l2 != null && l2.Any())
                                            {
                                                // The arc's usable value goes to GetDM with the link
                                                // where the domain was found, so the member may come
                                                // from a different link than this dimension's.
                                                dm = dimensionMembers.GetDM(_taxonomy, link1, Qname, lnk.Qname, dp.usable);
                                                break;
                                            }
                                        }

                                        if (dm == null)
                                        {
                                            throw new Exception("Не найдено измерение для концепта " + lnk.Name + " для targetRole = " + dp.targetRole);
                                        }
                                        AddMember(dm);
                                    }
                                    else
                                    {
                                        var dm = dimensionMembers.GetDM(_taxonomy, Link, Qname, lnk.Qname, dp.usable);
                                        AddMember(dm);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
