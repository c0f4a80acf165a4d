using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Узел правила: ограничивает аспекты ячеек правилами формул, без тега и по наборам правил с тегом
/// </summary>
public class SMRuleNode : ClosedNode
{
    protected SMRuleNode(IInformationProvider taxonomy, RuleNodeType dn, Link tableEnclosingLink, IParentChild parent,
        decimal order)
        : base(taxonomy, dn, tableEnclosingLink, parent, order)
    {
        Abstract = dn.@abstract;
        if (dn.Items != null && dn.Items.Any())
            ConstraintSets.Add(CreateConstraintSet(taxonomy, null, dn.Items));
        if (dn.ruleSet != null)
            foreach (var ruleSet in dn.ruleSet)
                ConstraintSets.Add(CreateConstraintSet(taxonomy, ruleSet.tag, ruleSet.Items));
    }

    public bool Abstract { get; private set; }

    private static ConstraintSet CreateConstraintSet(IInformationProvider taxonomy, string tag,
        XML.xbrl_org_2008_formula.abstractaspecttype[] aspects)
    {
        var constraintSet = new ConstraintSet(tag);
        foreach (var aspect in aspects ?? new XML.xbrl_org_2008_formula.abstractaspecttype[0])
            constraintSet.AddConstraint(Aspect.Aspect.Create(taxonomy, aspect));
        return constraintSet;
    }

    public static SMRuleNode CreateNode(IInformationProvider taxonomy, RuleNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order)
    {
        var node = new SMRuleNode(taxonomy, dn, tableEnclosingLink, parent, order);
        node.CreateSubtreeNodes(taxonomy, dn, tableEnclosingLink, node);
        return node;
    }
}
