/*
 * Represents one breakdown of a table axis and the tree of definition nodes under it. The
 * constructor takes the Russian standard label of the breakdown resource, attaches itself to the
 * parent and builds child nodes from breakdown-tree arcs in arc order. It then pads shorter
 * branches so every leaf sits at the same depth. GetTM turns the balanced tree into the header
 * model, one row per depth level.
 */
using System.Linq;
using System.Collections.Generic;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using XbrlTaxonomyNet.Utilities;

namespace XbrlTaxonomyNet.Table;

/// <summary>
///     Описывает лэйаут относительно одной оси в таблице. Ось привязывается к родительской ноде.
/// </summary>
public class Breakdown : IParentChild, IChildNodeOpenAspect
{
    #region Fields

    private IParentChild _parentNode;

    private List<IParentChild> _children;

    #endregion

    #region Properties

    public IParentChild Parent
    {
        get => _parentNode;
        set => _parentNode = value;
    }

    public List<IParentChild> Children
    {
        get
        {
            if (_children == null)
                _children = new List<IParentChild>();
            return _children;
        }
    }

    /// <summary>
    /// Keeps both sides of the link: the child is listed here and its Parent points back to this
    /// breakdown.
    /// </summary>
    public void AddChild(IParentChild newChild)
    {
        Children.Add(newChild);
        newChild.Parent = this;
    }

    /// <summary>
    /// The child's Parent is cleared even when the child was not in Children.
    /// </summary>
    public void RemoveChild(IParentChild newChild)
    {
        Children.Remove(newChild);
        newChild.Parent = null;
    }

    private List<Label> _labels = new List<Label>();

    public List<Label> Labels => _labels;
    public decimal Order { get; set; }
    public Axis Axis { get; set; }

    public string ChildNodeOpenAspectName { get; set; }

    /// <summary>
    /// Set by the period and dimension factories on first use to hold the auxiliary template of the
    /// open aspect.
    /// </summary>
    public AspectNode ChildOpenAspectNode { get; set; }

    #endregion

    #region Constructors

    public Breakdown(IInformationProvider taxonomy, breakdowntype breakdown, ILabeledElement breakdownItem,
        Link tableEnclosingLink, axistype axis, decimal order, IParentChild parent)
    {
        if (breakdownItem is Resource)
        {
            var labels = taxonomy.Taxonomy
                .GetElementLabelByHref((breakdownItem as Resource).href, "ru",
                "http://www.xbrl.org/2008/role/label");
            foreach (var label in labels)
                Labels.Add(new Label()
                {
                    Value = label,
                });
        }

        // Precondition: GetArcByStartLabel must return a list here, because a null result would
        // throw when iterated below.
        parent.AddChild(this);
        this.Order = order;
        // The axis enum is converted by its underlying numeric value, and GetTM converts it back
        // the same way.
        this.Axis = (Axis)axis;
        var childArcs =
            taxonomy.Taxonomy.GetArcByStartLabel(tableEnclosingLink, breakdown.label);
        // Only breakdown-tree arcs create children, in ascending arc order, each from the first
        // element found for arc.to.
        foreach (var arc in childArcs.OrderBy(p => p.order))
            if (arc.arcrole == "http://xbrl.org/arcrole/2014/breakdown-tree")
            {
                var childDefinitionNode =
                    (DefinitionNodeType)taxonomy.Taxonomy.GetElementByLabelInsideLink(tableEnclosingLink, arc.to)
                        .FirstOrDefault().ElementObject;
                Node.CreateNode(taxonomy, childDefinitionNode, tableEnclosingLink, this, arc.order);
            }

        // Balancing runs only after all children exist, since it measures the finished tree.
        this.HeightBalanceing();
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Получение максимальной вложенности, используется для формирования ± пустых нодов.
    /// </summary>
    private int GetMaxDepth(IParentChild startNode, int level)
    {
        // Depth counts edges from startNode, so a leaf returns its own level. Example: breakdown →
        // A → B, with A also holding a leaf C, gives 2.
        var maxLevel = level;
        foreach (var item in startNode.Children)
        {
            var itemMaxLevel = GetMaxDepth(item, level + 1);
            if (itemMaxLevel > maxLevel)
                maxLevel = itemMaxLevel;
        }

        return maxLevel;
    }

    /// <summary>
    /// Walks to each leaf and, if it sits above maxDepth, hangs a chain of maxDepth - level filler
    /// nodes below it. Each filler is placed under the previous one and gets order
    /// decimal.MinValue. Example: with maxDepth 3, a leaf at level 1 gets two fillers.
    /// </summary>
    private void AddRollupNodes(IParentChild startNode, int level, int maxDepth)
    {
        if (!startNode.Children.Any())
        {
            if (level < maxDepth)
                if (startNode is ClosedNode)
                {
                    var selfNode = startNode as ClosedNode;

                    // A closed leaf gets rollup nodes when it has no open-aspect child name or is
                    // a non-abstract SMRuleNode; otherwise it gets empty open nodes.
                    if (string.IsNullOrEmpty(selfNode.ChildNodeOpenAspectName) ||
                        (selfNode is SMRuleNode && !(selfNode as SMRuleNode).Abstract))
                    {
                        var emptyNode = selfNode;
                        for (var i = 0; i < maxDepth - level; i++)
                            emptyNode =
                                emptyNode.CreateRollupNode(decimal.MinValue);
                    }
                    else
                    {
                        IParentChild emptyNode = selfNode;
                        for (var i = 0; i < maxDepth - level; i++)
                            emptyNode =
                                OpenNode.CreateEmptyNode(emptyNode);
                    }
                }
                else if (startNode is OpenNode)
                {
                    var selfNode = startNode as OpenNode;
                    // An open leaf with an open-aspect child name gets empty open nodes; without
                    // one it gets rollup nodes.
                    if (!string.IsNullOrEmpty(selfNode.ChildNodeOpenAspectName))
                    {
                        var emptyNode = selfNode;
                        for (var i = 0; i < maxDepth - level; i++)
                            emptyNode = emptyNode.CreateEmptyNode();
                    }
                    else
                    {
                        IParentChild emptyNode = selfNode;
                        for (var i = 0; i < maxDepth - level; i++)
                            emptyNode = ClosedNode.CreateRollupNode(decimal.MinValue,
                                emptyNode);
                    }
                }
        }
        else
        {
            foreach (var child in startNode.Children)
                this.AddRollupNodes(child, level + 1, maxDepth);
        }
    }

    /// <summary>
    ///     Выравнивание узлов балансируемых для иерархии.
    /// </summary>
    public void HeightBalanceing()
    {
        // A leaf that is neither a ClosedNode nor an OpenNode is left unpadded.
        var maxLevel = GetMaxDepth(this, 0);
        this.AddRollupNodes(this, 0, maxLevel);
    }

    /// <summary>
    /// Builds the header model: one group carrying the breakdown labels, plus a header array that
    /// the Node children fill in Order. If the breakdown has no Node children, the header stays
    /// null.
    /// </summary>
    public headerstype GetTM()
    {
        var tm = new headerstype();
        tm.axis = (XbrlTaxonomyNet.XML.xbrl_org_2014_table.axistype)this.Axis;
        if (!string.IsNullOrEmpty(ChildNodeOpenAspectName))
            tm.childNodeOpenAspectName = ChildNodeOpenAspectName;
        var grType = new grouptype();
        grType.label = Labels.getTMLabels();
        tm.group = new[] { grType };

        var existingChildren = this.Children
            .Where(child => child is Node)
            .Select(child => child as Node)
            .OrderBy(p => p.Order);
        if (existingChildren.Any())
        {
            var existingChildrenArray = existingChildren.ToArray();
            // Sized to the depth of the tree, one row per level below the breakdown.
            var hta = new headertype[this.GetMaxDepth(this, 0)];
            grType.header = hta;
            for (var i = 0; i < existingChildrenArray.Length; i++)
                hta = existingChildrenArray[i].GetTM(hta);
        }

        return tm;
    }

    #endregion
}
