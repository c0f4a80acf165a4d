/*
 * Common base for axis nodes bound to an XBRL aspect. The static factory dispatches on the
 * definition's aspect kind to the concept, entity-identifier, period, unit or dimension factory.
 * Each constructor loads the node's aspect-node-filter arcs into Filters and records whether the
 * node is an auxiliary template. CreateSubtreeNodes builds children from definition-node-subtree
 * arcs and passes that flag down. GetTMint writes the node and its descendants into the per-level
 * header rows of the table model.
 */
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.Filters;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlTaxonomyNet.Table;

public class AspectNode : OpenNode
{
    #region Fields

    /// <summary>
    /// Set once at construction. An auxiliary node passes it to every child aspect node, so a whole
    /// template subtree is built without enumerating open-aspect values.
    /// </summary>
    private bool _isAuxNode;

    /// <summary>
    /// Each filter is paired with its complement flag; true means the filter's result is inverted
    /// when values are tested.
    /// </summary>
    private List<Tuple<Filter, bool>> _filters;

    #endregion

    #region Properties

    public string AspectName { get; protected set; }

    public bool IncludeUnreportedValue { get; protected set; }

    protected bool IsAuxNode
    {
        get => _isAuxNode;
        private set => _isAuxNode = value;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Filters are read after the OpenNode base constructor but before any derived constructor
    /// body, so AspectName is still unset while GetFilters runs.
    /// </summary>
    protected AspectNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool createAuxNode, string idNode, string idParentNode, bool forDataEntry)
        : base(taxonomy, dn, tableEnclosingLink, parent, order, forDataEntry)
    {
        IsAuxNode = createAuxNode;
        IdNode = idNode;
        IdParentNode = idParentNode;
        GetFilters(taxonomy, dn, tableEnclosingLink);
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Returns null when the aspect kind is none of the five handled kinds, or when the chosen
    /// factory itself returns null.
    /// </summary>
    public static AspectNode CreateNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool createAuxNode)
    {
        AspectNode aspectNode = null;

        if (dn.AspectItemElementName == AspectItemChoiceType.conceptAspect)
            aspectNode = AspectConceptNode.CreateNode(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode);
        else if (dn.AspectItemElementName == AspectItemChoiceType.entityIdentifierAspect)
            aspectNode =
                AspectEntityIdentifierNode.CreateNode(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode);
        if (dn.AspectItemElementName == AspectItemChoiceType.periodAspect)
            aspectNode = AspectPeriodNode.CreateNode(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode);
        if (dn.AspectItemElementName == AspectItemChoiceType.unitAspect)
            aspectNode = AspectUnitNode.CreateNode(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode);
        if (dn.AspectItemElementName == AspectItemChoiceType.dimensionAspect)
            aspectNode = AspectDimensionNode.CreateNode(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode);

        return aspectNode;
    }

    #endregion

    protected override void CreateSubtreeNodes(IInformationProvider taxonomy, DefinitionNodeType dn,
        Link tableEnclosingLink, IParentChild parent)
    {
        var childArcs =
            taxonomy.Taxonomy.GetArcByStartLabel(tableEnclosingLink, dn.label);
        // Child arcs are processed in ascending arc order and only definition-node-subtree arcs
        // create children. The first element found for arc.to is taken as the child definition.
        if (childArcs != null)
            foreach (var arc in childArcs.OrderBy(p => p.order))
                if (arc.arcrole == "http://xbrl.org/arcrole/2014/definition-node-subtree")
                {
                    var childDefinitionNode =
                        (DefinitionNodeType)taxonomy.Taxonomy
                            .GetElementByLabelInsideLink(tableEnclosingLink, arc.to).FirstOrDefault().ElementObject;
                    // Aspect children are created with this node as parent and with this node's
                    // auxiliary flag. Any other definition goes to Node.CreateNode.
                    if (childDefinitionNode is AspectNodeType aspectNode)
                        CreateNode(taxonomy, aspectNode, tableEnclosingLink, this, arc.order, IsAuxNode);
                    else
                        XbrlTaxonomyNet.Table.Node.CreateNode(taxonomy, childDefinitionNode, tableEnclosingLink, this,
                            arc.order);
                }
    }

    /// <summary>
    /// Appends one header cell for startNode to row htArr[level], creating the row and its cell
    /// list on first use. It then recurses into Node children in Order with level + 1, so htArr
    /// must be long enough for the deepest descendant. Example: a node at level 0 with two children
    /// writes one cell in row 0, then each child adds a cell to row 1.
    /// </summary>
    public override headertype[] GetTMint(IParentChild startNode, int level, headertype[] htArr)
    {
        var selfNode = startNode as Node;

        if (htArr[level] == null)
            htArr[level] = new headertype();

        List<headerCelltype> listCell = null;
        if (htArr[level].cell != null)
            listCell = htArr[level].cell;
        else
            listCell = new List<headerCelltype>();

        var cell = new headerCelltype();
        cell.label = selfNode.Labels.getTMLabels();
        cell.span = selfNode.GetSpan(startNode).ToString();

        if (!string.IsNullOrEmpty(ChildNodeOpenAspectName))
            cell.childNodeOpenAspectName = ChildNodeOpenAspectName;

        cell.nodeOpenAspectName = AspectName;
        cell.idOpenAspectNode = IdNode;
        cell.forDataEntry = ForDataEntry;

        // Constraints from all constraint sets are merged with Union, which drops entries equal to
        // ones already collected.
        var constraintTMList = new List<constrainttype>();
        foreach (var variant in selfNode.ConstraintSets)
            constraintTMList = constraintTMList.Union(variant.Constraints).ToList();
        cell.constraint = constraintTMList.ToArray();

        // Rollup comes from a ClosedNode and the empty flag from an OpenNode; for any other kind
        // of node the cell keeps rollup false.
        cell.rollup = false;
        if (selfNode is ClosedNode)
        {
            var closedNode = selfNode as ClosedNode;
            cell.rollup = closedNode.Rollup;
        }

        if (selfNode is OpenNode)
        {
            var openNode = selfNode as OpenNode;
            cell.emptyNode = openNode.EmptyNode;
        }

        listCell.Add(cell);
        htArr[level].cell = listCell;

        var existingChildren = startNode.Children
            .Where(child => child is Node)
            .Select(child => child as Node)
            .OrderBy(p => p.Order);
        if (existingChildren != null)
        {
            var existingChildrenArray = existingChildren.ToArray();
            if (existingChildrenArray.Any())
            {
                for (var i = 0; i < existingChildrenArray.Length; i++)
                    htArr = existingChildrenArray[i].GetTMint(existingChildrenArray[i], level + 1, htArr);
            }
        }

        return htArr;
    }

    public List<Tuple<Filter, bool>> Filters
    {
        get
        {
            if (_filters == null)
                _filters = new List<Tuple<Filter, bool>>();
            return _filters;
        }
    }

    /// <summary>
    /// Only aspect-node-filter arcs starting at this node are read, and each must carry an
    /// AspectNodeFilterArc or an exception stops construction. Every Filter element at the arc's
    /// target is added with that arc's complement flag, so one arc can add several filters.
    /// </summary>
    protected virtual void GetFilters(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink)
    {
        var childArcs =
            taxonomy.Taxonomy.GetArcByStartLabel(tableEnclosingLink, dn.label);
        if (childArcs != null)
            foreach (var arc in childArcs.Where(p => p.arcrole == "http://xbrl.org/arcrole/2014/aspect-node-filter"))
            {
                var childElement = taxonomy.Taxonomy
                    .GetElementByLabel(tableEnclosingLink, arc.to);
                var complement = false;

                if (arc.ElementObject is AspectNodeFilterArc)
                    complement = (arc.ElementObject as AspectNodeFilterArc).complement;
                else
                    throw new Exception($"Неправильный тип арки по роли {arc.arcrole}");

                foreach (var element in childElement)
                    if (element is Filter)
                        Filters.Add(new Tuple<Filter, bool>(element as Filter, complement));
            }
    }
}
