using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Узел по сети связей: раскрывается в узлы концептов (conceptRelationshipNode) или членов измерения
/// (dimensionRelationshipNode), один ряд узлов в порядке обхода сети: у родительского узла нет
/// своей строки, столбца или среза Z, поэтому сеть не вкладывается
/// </summary>
public class RelationshipNode : ClosedNode
{
    protected RelationshipNode(IParentChild parent, string idNode, decimal order)
        : base(parent)
    {
        IdNode = idNode;
        Order = order;
    }

    /// <summary>
    /// Builds one node per concept reached from the relationship sources along formulaAxis
    /// (descendant-or-self by default) in the links of linkrole, up to generations levels (0 means
    /// all), all side by side under parent in the network's order. Without sources a concept
    /// network starts at its roots and a dimension network at the dimension. Returns the first
    /// node made under parent, or null when the network is empty.
    /// </summary>
    public static ClosedNode CreateNode(IInformationProvider taxonomy, RelationshipNodeType dn,
        Link tableEnclosingLink, IParentChild parent, decimal order)
    {
        var dimensionNode = dn as dimensionRelationshipNodetype;
        var arcroles = dimensionNode != null
            ? new[] { "http://xbrl.org/int/dim/arcrole/dimension-domain", "http://xbrl.org/int/dim/arcrole/domain-member" }
            : new[] { ((conceptRelationshipNodetype)dn).arcrole };
        var linkrole = dn.linkrole ?? "http://www.xbrl.org/2003/role/link";
        var links = taxonomy.Taxonomy.GetTaxonomyLinkByRole(linkrole);
        var axis = dn.formulaAxis ?? "descendant-or-self";
        if (axis.StartsWith("sibling"))
            throw new NotSupportedException($"Ось {axis} узла {dn.label} не поддерживается");
        int.TryParse(dn.generations, out var generations);

        // Targets of the concept's relationships in arc order.
        List<Concept> GetTargets(Concept concept)
        {
            var targets = new List<Concept>();
            foreach (var link in links)
                foreach (var locator in taxonomy.Taxonomy.GetLocatorByHref(link, concept.href))
                    foreach (var arc in taxonomy.Taxonomy.GetArcByStartLabel(link, locator.label)
                                 .Where(p => arcroles.Contains(p.arcrole)).OrderBy(p => p.order))
                        targets.AddRange(taxonomy.Taxonomy.GetElementByLabel(link, arc.to).OfType<Concept>());
            return targets;
        }

        RelationshipNode CreateConceptNode(Concept concept, IParentChild under, decimal nodeOrder)
        {
            var node = new RelationshipNode(under, (dn.id ?? dn.label) + "#" + concept.Id, nodeOrder)
                { TagSelector = dn.tagSelector };
            var label = taxonomy.Taxonomy.GetConceptLabelByHrefForRole(concept.href, linkrole).FirstOrDefault();
            if (label != null)
                node.Labels.Add(new Label() { Value = label, Source = LabelSourceEnum.processor });
            var constraintSet = new ConstraintSet(null);
            constraintSet.AddConstraint(dimensionNode != null
                ? new AspectExplicitDimension(taxonomy, dimensionNode.dimension, false, concept.Qname, null)
                : AspectConcept.Create(taxonomy,
                    new XML.xbrl_org_2008_formula.aspectsAbstractaspectConcept() { Item = concept.Qname }));
            node.ConstraintSets.Add(constraintSet);
            return node;
        }

        // Nodes for the targets of concept under "under", followed by their own targets while the
        // axis is a descendant axis; all take the node's order, so they keep the order made here.
        void CreateTargetNodes(Concept concept, IParentChild under, int generation)
        {
            if (generations > 0 && generation > generations)
                return;
            foreach (var target in GetTargets(concept))
            {
                CreateConceptNode(target, under, order);
                if (axis.StartsWith("descendant"))
                    CreateTargetNodes(target, under, generation + 1);
            }
        }

        List<Concept> sources;
        if (dn.relationshipSource != null && dn.relationshipSource.Any())
            sources = dn.relationshipSource.Select(p => (Concept)taxonomy.Taxonomy.GetConceptByQname(p)).ToList();
        else if (dimensionNode != null)
            sources = new List<Concept> { (Concept)taxonomy.Taxonomy.GetConceptByQname(dimensionNode.dimension) };
        else
        {
            var targets = taxonomy.Taxonomy.Concepts.SelectMany(GetTargets).ToHashSet();
            sources = taxonomy.Taxonomy.Concepts.Where(p => !targets.Contains(p) && GetTargets(p).Any()).ToList();
        }

        var first = parent.Children.Count;
        foreach (var source in sources)
        {
            if (axis.EndsWith("-or-self"))
                CreateConceptNode(source, parent, order);
            CreateTargetNodes(source, parent, 1);
        }
        return parent.Children.Skip(first).FirstOrDefault() as ClosedNode;
    }
}
