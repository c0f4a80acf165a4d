using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using XbrlTaxonomyNet.Utilities;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Node of a breakdown tree: closed nodes (rule and relationship nodes, rollups) and open nodes
/// (aspect nodes, empty fillers). Children are kept in Order.
/// </summary>
public abstract class Node : IParentChild, IChildNodeOpenAspect
{
    #region Fields

    private IParentChild _parentNode;

    private List<IParentChild> _children;

    private List<Label> _labels = new List<Label>();

    private List<ConstraintSet> _constraintSets = new List<ConstraintSet>();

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

    public void AddChild(IParentChild newChild)
    {
        Children.Add(newChild);
        newChild.Parent = this;
    }

    public void RemoveChild(IParentChild newChild)
    {
        Children.Remove(newChild);
        newChild.Parent = null;
    }

    /// <summary>
    /// Id of the definition node; open-value nodes get the id of their value, and filler nodes the
    /// id of the node they hang under, so a joined breakdown finds its parent by the leaf.
    /// </summary>
    public string IdNode { get; protected set; }

    public string IdParentNode { get; protected set; }

    public decimal Order { get; set; }

    public List<Label> Labels => _labels;

    public List<ConstraintSet> ConstraintSets => _constraintSets;

    public string TagSelector { get; protected set; }

    public bool ForDataEntry { get; protected set; }

    public string ChildNodeOpenAspectName { get; set; }

    public AspectNode ChildOpenAspectNode { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Filler node under parent (rollup or empty node).
    /// </summary>
    protected Node(IParentChild parent)
    {
        IdNode = (parent as Node)?.IdNode;
        parent?.AddChild(this);
    }

    protected Node(IInformationProvider taxonomy, DefinitionNodeType dn, Link tableEnclosingLink, IParentChild parent,
        decimal order)
    {
        IdNode = dn.id ?? dn.label;
        Order = order;
        TagSelector = dn.tagSelector;
        parent?.AddChild(this);
        FillLabels(taxonomy, dn, tableEnclosingLink);
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Builds the node for a definition node with its subtree under parent; aspect nodes may give
    /// null (see AspectNode.CreateNode).
    /// </summary>
    public static Node CreateNode(IInformationProvider taxonomy, DefinitionNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order)
    {
        if (dn is AspectNodeType aspectNode)
            return AspectNode.CreateNode(taxonomy, aspectNode, tableEnclosingLink, parent, order, false);
        return ClosedNode.CreateNode(taxonomy, (closedDefinitionNodetype)dn, tableEnclosingLink, parent, order);
    }

    #endregion

    #region Methods

    protected virtual void FillLabels(IInformationProvider taxonomy, DefinitionNodeType dn, Link tableEnclosingLink)
    {
    }

    /// <summary>
    /// Follows the definition-node-subtree arcs of dn in arc order and builds each child under
    /// parent.
    /// </summary>
    protected virtual void CreateSubtreeNodes(IInformationProvider taxonomy, DefinitionNodeType dn,
        Link tableEnclosingLink, IParentChild parent)
    {
        foreach (var arc in taxonomy.Taxonomy.GetArcByStartLabel(tableEnclosingLink, dn.label).OrderBy(p => p.order))
            if (arc.arcrole == "http://xbrl.org/arcrole/2014/definition-node-subtree")
            {
                var childDefinitionNode =
                    (DefinitionNodeType)taxonomy.Taxonomy
                        .GetElementByLabelInsideLink(tableEnclosingLink, arc.to).FirstOrDefault().ElementObject;
                CreateNode(taxonomy, childDefinitionNode, tableEnclosingLink, parent, arc.order);
            }
    }

    /// <summary>
    /// Number of header cells the node covers: the number of leaves under it.
    /// </summary>
    public int GetSpan(IParentChild node)
    {
        var children = node.Children.Where(child => child is Node).ToList();
        return children.Any() ? children.Sum(GetSpan) : 1;
    }

    /// <summary>
    /// Header rows of the subtree from this node on, the node's own cell in the first row.
    /// </summary>
    public headertype[] GetTM(headertype[] htArr)
    {
        return GetTMint(this, 0, htArr);
    }

    /// <summary>
    /// Appends this node's header cell to row "level" and recurses into children at level + 1.
    /// </summary>
    public virtual headertype[] GetTMint(IParentChild startNode, int level, headertype[] htArr)
    {
        if (htArr[level] == null)
            htArr[level] = new headertype();
        if (htArr[level].cell == null)
            htArr[level].cell = new List<headerCelltype>();

        var cell = new headerCelltype();
        cell.label = Labels.getTMLabels();
        cell.span = GetSpan(startNode).ToString();
        if (!string.IsNullOrEmpty(ChildNodeOpenAspectName))
            cell.childNodeOpenAspectName = ChildNodeOpenAspectName;
        cell.tagSelector = TagSelector;

        var constraintTMList = new List<constrainttype>();
        foreach (var variant in ConstraintSets)
            constraintTMList = constraintTMList.Union(variant.Constraints).ToList();
        cell.constraint = constraintTMList.ToArray();

        cell.rollup = this is ClosedNode closedNode && closedNode.Rollup;
        cell.emptyNode = this is OpenNode openNode && openNode.EmptyNode;

        htArr[level].cell.Add(cell);

        foreach (var child in startNode.Children.Where(child => child is Node).Select(child => child as Node).OrderBy(p => p.Order).ToArray())
            htArr = child.GetTMint(child, level + 1, htArr);

        return htArr;
    }

    #endregion
}
