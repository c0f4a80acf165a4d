/*
 * Node for one concept as a primary item in one definition link, arranged in a tree by
 * domain-member arcs. Construction reads its children at once, getting each through
 * PICollection.GetPI, so children are shared and built recursively. TaxonomyDimensions then
 * attaches hypercubes with AddHC. CheckHC requires the members to pass every hypercube on the item
 * and on its PrimaryItem ancestors.
 */
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
namespace XbrlTaxonomyNet.Dimension;

public class PrimaryItem : IParentChild
{
    private IParentChild? _parentNode;
    public IParentChild? Parent
    {
        get
        {
            return _parentNode;
        }
        set
        {
            _parentNode = value;
        }
    }

    private List<IParentChild> _children;
    public List<IParentChild> Children
    {
        get
        {
            if (_children == null)
            {
                _children = new List<IParentChild>();
            }
            return _children;
        }
    }

    public void AddChild(IParentChild newChild)
    {
        this.Children.Add(newChild);
        // A child added under a second parent keeps only the last one as Parent, though it stays
        // in both Children lists.
        newChild.Parent = this;
    }

    public void RemoveChild(IParentChild newChild)
    {
        this.Children.Remove(newChild);
        newChild.Parent = null;
    }

    private List<HypercubeBase>? _hypercubes;
    public List<HypercubeBase> Hypercubes
    {
        get { return _hypercubes ?? (_hypercubes = new List<HypercubeBase>()); }
    }

    List<HypercubeBase> _effectiveHypercubes;
    public List<HypercubeBase> EffectiveHypercubes
    {
        get
        {
            if(_effectiveHypercubes == null)
            {
                // Built once, on first read. With no PrimaryItem parent this is the Hypercubes
                // list itself. With a parent it is a new list from Union, which drops repeated
                // cubes by reference, so AddHC calls made afterwards on this item or its ancestors
                // are not seen.
                _effectiveHypercubes = Hypercubes;

                PrimaryItem pi = Parent as PrimaryItem;
                if (pi != null)
                {
                    // The parent's set is itself computed recursively, so cubes are inherited from
                    // every PrimaryItem ancestor.
                    _effectiveHypercubes = _effectiveHypercubes.Union(pi.EffectiveHypercubes).ToList();
                }
            }
            return _effectiveHypercubes;
        }
    }


    ITaxonomyXBRL _taxonomy;
    internal PrimaryItem(ITaxonomyXBRL taxonomy, PICollection piCollection, Link link, IConcept concept)
    {
        this.Concept = concept;
        this.Link = link;
        _taxonomy = taxonomy;

        ReadChildren(piCollection, link, concept);
    }

    public IConcept Concept { get; set; }
    public Link Link { get; set; }

    private void ReadChildren(PICollection piCollection, Link link, IConcept concept)
    {
        var lh = _taxonomy.GetLocatorByHref(link, concept.href);
        foreach (var l in lh)
        {
            var la = _taxonomy.GetArcByStartLabel(link, l.label);
            if (la != null && la.Any())
            {
                // Arcs are filtered by arcrole before the DefinitionArc cast, so other arc kinds
                // are skipped.
                var dla = la.Where(p => p.arcrole == "http://xbrl.org/int/dim/arcrole/domain-member");
                foreach (var l1 in dla)
                {
                    var da = l1 as DefinitionArc;
                    if (da != null)
                    {
                        if(!String.IsNullOrEmpty(da.targetRole))
                        {
                            PrimaryItem chpi = null;
                            var links = _taxonomy.GetTaxonomyLinkByRole(da.targetRole).Where(p => p.link is definitionLink);
                            foreach (var link1 in links)
                            {
                                // The label from the arc is looked up inside each targeted link.
                                foreach (var le in _taxonomy.GetElementByLabel(link1, l1.to))
                                {
                                    Concept lncpt = le as Concept;
                                    if (lncpt != null)
                                    {
                                        chpi = piCollection.GetPI(_taxonomy, link1, lncpt);
                                        // Leaves the element loop; the link loop stops below
                                        // once a child is found.
                                        break;
                                    }
                                }
                                if (chpi != null)
                                {
                                    break;
                                }
                            }
                            if (chpi == null)
                            {
                                // A targetRole with no concept for the label in any definition
                                // link stops the whole read with an exception.
                                throw new Exception("Не найден элемент с меткой " + l1.to + " для targetRole = " + da.targetRole);
                            }
                            AddChild(chpi);
                        }
                        else
                        {
                            // Without a targetRole, every concept carrying that label in the same
                            // link becomes a child.
                            foreach (var le in _taxonomy.GetElementByLabel(link, l1.to))
                            {
                                Concept lncpt = le as Concept;
                                if (lncpt != null)
                                {
                                    PrimaryItem chpi = piCollection.GetPI(_taxonomy, link, lncpt);
                                    AddChild(chpi);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void AddHC(HypercubeBase hc)
    {
        if(!Hypercubes.Contains(hc))
        {
            Hypercubes.Add(hc);
        }
    }

    public bool CheckHC(IList<XbrlTaxonomyNet.Dimension.DimensionMember> members)
    {
        // All hypercubes must pass, and an item with none accepts any members. An
        // ExclusionHypercube here passes only when the members do not fit it.
        foreach(var hc in EffectiveHypercubes)
        {
            if (!hc.CheckHC(members))
            {
                return false;
            }
        }

        return true;
    }
}
