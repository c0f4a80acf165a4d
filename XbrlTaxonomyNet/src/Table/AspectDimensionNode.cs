/*
 * Builds axis nodes for an XBRL dimension aspect and expands them into one node per open-aspect
 * value that the taxonomy reports for the parent. The static factory first keeps an auxiliary
 * template node, whose aspect-node-filter list decides which values are kept. A complement arc
 * inverts its filter's test. Each kept value becomes a node with one constraint set, processor
 * labels and its own copy of the definition subtree.
 */
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.Filters;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Узел оси, включающий измерения
/// </summary>
public class AspectDimensionNode : AspectNode
{
    #region Constructors

    /// <summary>
    /// Reads the dimension QName and includeUnreportedValue from the aspect item, so dn.AspectItem
    /// must be a dimensionAspectSpectype or the cast throws. The base constructor has already
    /// loaded the filters by the time this body runs.
    /// </summary>
    protected AspectDimensionNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool createAuxNode = false, string idNode = null, string idParentNode = null,
        bool forDataEntry = false)
        : base(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode, idNode, idParentNode, forDataEntry)
    {
        this.AspectName = ((dimensionAspectSpectype)dn.AspectItem).Value.ToString();
        this.IncludeUnreportedValue = ((dimensionAspectSpectype)dn.AspectItem).includeUnreportedValue;
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Returns the node built for the last kept open-aspect value. It returns null when
    /// createAuxNode is true or when no value passes the filters. Every kept node is created with
    /// the same parent and order.
    /// </summary>
    public static AspectDimensionNode CreateNode(IInformationProvider taxonomy, AspectNodeType dn,
        Link tableEnclosingLink, IParentChild parent, decimal order, bool createAuxNode = false)
    {
        AspectDimensionNode aspectDimensionNode = null;


        //Если у корня нету дочерниго аспекта и родитель у оси (парент не имеет аспекта)
        if (parent is IChildNodeOpenAspect &&
            (parent as IChildNodeOpenAspect).ChildOpenAspectNode == null && !(parent is AspectNode))
        {
            // First use under a breakdown or a non-aspect node builds an auxiliary template with
            // no parent and its own subtree. It is stored as the parent's ChildOpenAspectNode, so
            // later calls for the same parent skip this branch.
            aspectDimensionNode = new AspectDimensionNode(taxonomy, dn, tableEnclosingLink, null, order, true);
            aspectDimensionNode.CreateSubtreeNodes(taxonomy, dn, tableEnclosingLink, aspectDimensionNode);
            (parent as IChildNodeOpenAspect).ChildOpenAspectNode = aspectDimensionNode;
        }
        else if (createAuxNode)
        {
            // Inside an auxiliary subtree the template is attached to the parent only when that
            // parent is an AspectNode; otherwise the cast yields null.
            aspectDimensionNode = new AspectDimensionNode(taxonomy, dn, tableEnclosingLink, parent as AspectNode, order,
                true);
            aspectDimensionNode.CreateSubtreeNodes(taxonomy, dn, tableEnclosingLink, aspectDimensionNode);
        }
        else
            aspectDimensionNode = new AspectDimensionNode(taxonomy, dn, tableEnclosingLink, null, order, true);

        // Whichever branch ran, aspectDimensionNode is used below only for its Filters, and
        // currentAspect holds the value that is returned.
        AspectDimensionNode currentAspect = null;
        if (!createAuxNode)
        {
            // Open values are looked up within the parent's scope only when the parent is a Node
            // or a Breakdown; otherwise null is passed.
            IParentChild openAspectParentNode = null;
            if (parent is Node || parent is Breakdown)
                openAspectParentNode = parent;

            var tupleOpenAspectList =
                taxonomy.GetOpenAspects(((dimensionAspectSpectype)dn.AspectItem).Value.ToString(), openAspectParentNode);
            // The dimension name recorded on the parent is later written into header cells and
            // decides which filler kind Breakdown adds under it.
            if (parent is IChildNodeOpenAspect)
                (parent as IChildNodeOpenAspect).ChildNodeOpenAspectName =
                    ((dimensionAspectSpectype)dn.AspectItem).Value.ToString();

            foreach (var tupleOpenAspectNode in tupleOpenAspectList)
            {
                // A value is kept only if every filter accepts it, and with no filters every value
                // is kept. Example: filter A matches without complement (true) and filter B
                // matches with complement (false), so createNode ends false and no node is made.
                var createNode = true;

                foreach (var filter in aspectDimensionNode.Filters)
                {
                    var currentAspectFromDataNode = tupleOpenAspectNode.Aspect;
                    // For an explicit-dimension filter, the value is rebuilt as an
                    // AspectExplicitDimension from the filter's dimension QName plus the value's
                    // Omit, member QName and QName expression. The check is then made against the
                    // filter's own dimension.
                    if (filter.Item1 is ExplicitDimensionFilter && tupleOpenAspectNode.Aspect is AspectExplicitDimension)
                        currentAspectFromDataNode = new AspectExplicitDimension(taxonomy,
                            (filter.Item1 as ExplicitDimensionFilter).Dimension.Qname,
                            (tupleOpenAspectNode.Aspect as AspectExplicitDimension).Omit,
                            (tupleOpenAspectNode.Aspect as AspectExplicitDimension).QnameModel.Qname,
                            (tupleOpenAspectNode.Aspect as AspectExplicitDimension).QnameModel.QnameExpression);

                    var filterResult = filter.Item1.CheckAspect(currentAspectFromDataNode);
                    //Измни на противоположное значение, если у фильтра указано дополнение
                    createNode = createNode && (filter.Item2 ? !filterResult : filterResult);
                }

                //Создает ноду, если значение данной оси есть в фактах
                if (createNode)
                {
                    // Each kept value gets a non-auxiliary node carrying its entry's identifiers
                    // and data-entry flag, a single constraint set holding that aspect, labels
                    // from the aspect, and its own subtree.
                    currentAspect = new AspectDimensionNode(taxonomy, dn, tableEnclosingLink, parent, order, false,
                        tupleOpenAspectNode.IdNode, tupleOpenAspectNode.IdParentNode, tupleOpenAspectNode.ForDataEntry);
                    var constraintSet = new ConstraintSet(null);
                    constraintSet.AddConstraint(tupleOpenAspectNode.Aspect);
                    currentAspect.ConstraintSets.Add(constraintSet);
                    currentAspect.FillLabels(tupleOpenAspectNode.Aspect);
                    currentAspect.CreateSubtreeNodes(taxonomy, dn, tableEnclosingLink, currentAspect);
                }
            }
        }

        return currentAspect;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Copies each label string of the aspect into Labels, with the processor as source.
    /// </summary>
    protected void FillLabels(Aspect.Aspect aspect)
    {
        foreach (var itemLabel in aspect.Labels)
        {
            this.Labels.Add(new Label()
            {
                Value = itemLabel,
                Source = LabelSourceEnum.processor,
            });
        } //foreach (var itemLabel in aspect.Labels)
    }

    #endregion
}
