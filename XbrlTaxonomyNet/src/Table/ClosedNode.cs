/*
 * Closed definition nodes of a table axis. The factory sends rule nodes to SMRuleNode and
 * relationship nodes to RelationshipNode, and rejects any other type. Labels are taken from the
 * node's resources. Rollup nodes, flagged with Rollup, are created as fillers under an existing
 * node, for example when Breakdown balances branch depths.
 */
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Закрытый нод
/// </summary>
public class ClosedNode : Node
{
    #region Fields
    /// <summary>
    /// Marks a filler node; GetTMint copies it into the header cell's rollup flag.
    /// </summary>
    private bool _rollup;
    #endregion
    #region Constructors

    /// <summary>
    /// Used only by the rollup factories below, with nothing but a parent.
    /// </summary>
    protected ClosedNode(IParentChild parent)
        : base(parent)
    {
    }

    protected ClosedNode(IInformationProvider taxonomy, closedDefinitionNodetype dn, Link tableEnclosingLink,
        IParentChild parent, decimal order)
        : base(taxonomy, dn, tableEnclosingLink, parent, order)
    {
    }

    #endregion

    #region Properties
    public bool Rollup
    {
        get => _rollup;
        protected set => _rollup = value;
    }
    #endregion

    #region Static Methods

    /// <summary>
    /// Any closed definition other than a rule or relationship node raises ArgumentException.
    /// </summary>
    public static ClosedNode CreateNode(IInformationProvider taxonomy, closedDefinitionNodetype dn,
        Link tableEnclosingLink, IParentChild parent, decimal order)
    {
        if (dn is RuleNodeType)
            return SMRuleNode.CreateNode(taxonomy, dn as RuleNodeType, tableEnclosingLink, parent, order);
        if (dn is RelationshipNodeType)
            return RelationshipNode.CreateNode(taxonomy, dn as RelationshipNodeType, tableEnclosingLink, parent, order);

        throw new ArgumentException($"Создание структурного нода для типа \"{dn.GetType()}\"не предусмотрено");
    }

    #endregion

    #region Methods

    /// <summary>
    /// For each Resource element under the node's label, adds at most one Russian standard label
    /// and at most one Russian rc-code label. The rc-code label keeps its role and language so it
    /// can be told apart from the plain one; elements that are not Resource are skipped.
    /// </summary>
    protected override void FillLabels(IInformationProvider taxonomy, DefinitionNodeType dn, Link tableEnclosingLink)
    {
        var labels =
            taxonomy.Taxonomy.GetElementByLabelInsideLink(tableEnclosingLink, dn.label);
        foreach (var label in labels)
            if (label is Resource)
            {
                var labelTexts = taxonomy.Taxonomy
                    .GetElementLabelByHref((label as Resource).href, "ru",
                        "http://www.xbrl.org/2008/role/label");
                foreach (var itemLabelText in labelTexts)
                {
                    this.Labels.Add(new Label()
                    {
                        Value = itemLabelText,
                    });
                    break; //взяли только первый
                }

                labelTexts = taxonomy.Taxonomy
                    .GetElementLabelByHref((label as Resource).href, "ru",
                        "http://www.eurofiling.info/xbrl/role/rc-code");
                foreach (var itemLabelText in labelTexts)
                {
                    this.Labels.Add(new Label()
                    {
                        Value = itemLabelText,
                        Lang = "ru",
                        Role = "http://www.eurofiling.info/xbrl/role/rc-code"
                    });
                    break; //взяли только первый
                }
            }
    }
    /// <summary>
    /// Создание роллап нода, использовать только для дочерних нодов. Для ПРНР чтобы каждый раз новый объект создавался.
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    public ClosedNode CreateRollupNode(decimal order)
    {
        // Each call makes a new node with this node as parent and Rollup true. Breakdown chains
        // these calls so each filler sits under the previous one.
        return new ClosedNode(this) { Rollup = true, Order = order };
    }
    public static ClosedNode CreateRollupNode(decimal order, IParentChild parent)
    {
        // Same as the instance version but for any IParentChild parent, used when the leaf being
        // padded is not a ClosedNode.
        return new ClosedNode(parent) { Rollup = true, Order = order };
    }
    #endregion
}
