/*
 * Builds axis nodes for the period aspect using the same pattern as the dimension node. It keeps
 * an auxiliary template node, then, outside auxiliary subtrees, creates one node per period value
 * that the taxonomy reports as open for the parent. Each node gets one constraint set, processor
 * labels and its own subtree. Filters are loaded by the base constructor but not applied to period
 * values.
 */
using XbrlTaxonomyNet.Aspect;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Узел оси по периоду
/// </summary>
public class AspectPeriodNode : AspectNode
{
    #region Constructors

    protected AspectPeriodNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool createAuxNode = false, string idNode = null, string idParentNode = null,
        bool forDataEntry = false)
        : base(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode, idNode, idParentNode, forDataEntry)
    {
        this.AspectName = "period";
    }

    #endregion

    #region Static Methods

    public static AspectPeriodNode CreateNode(IInformationProvider taxonomy, AspectNodeType dn,
        Link tableEnclosingLink, IParentChild parent, decimal order, bool createAuxNode = false)
    {
        AspectPeriodNode aspectPeriodNode = null;

        //Если у корня нету дочерниго аспекта и родитель у оси (парент не имеет аспекта)
        if (parent is IChildNodeOpenAspect &&
            (parent as IChildNodeOpenAspect).ChildOpenAspectNode == null && !(parent is AspectNode))
        {
            // When the parent has no open-aspect child yet, an auxiliary template without a parent
            // is built with its subtree and stored on the parent. Later calls for that parent skip
            // this branch.
            aspectPeriodNode = new AspectPeriodNode(taxonomy, dn, tableEnclosingLink, null, order, true);
            aspectPeriodNode.CreateSubtreeNodes(taxonomy, dn, tableEnclosingLink, aspectPeriodNode);
            (parent as IChildNodeOpenAspect).ChildOpenAspectNode = aspectPeriodNode;
        }
        else if (createAuxNode)
        {
            aspectPeriodNode = new AspectPeriodNode(taxonomy, dn, tableEnclosingLink, parent as AspectNode, order,
                true);
            aspectPeriodNode.CreateSubtreeNodes(taxonomy, dn, tableEnclosingLink, aspectPeriodNode);
        }
        else
            aspectPeriodNode = new AspectPeriodNode(taxonomy, dn, tableEnclosingLink, null, order, true);

        // The returned value is the node for the last period value, or null when createAuxNode is
        // true or no value exists.
        AspectPeriodNode currentAspect = null;
        if (!createAuxNode)
        {
            IParentChild openAspectParentNode = null;
            if (parent is Node || parent is Breakdown)
                openAspectParentNode = parent;

            // The lookup is scoped to the parent only when it is a Node or Breakdown, and the
            // parent is then marked as having period children.
            var tupleOpenAspectList = taxonomy.GetOpenAspects("period", openAspectParentNode);

            if (parent is IChildNodeOpenAspect)
                (parent as IChildNodeOpenAspect).ChildNodeOpenAspectName = "period";

            foreach (var tupleOpenAspectNode in tupleOpenAspectList)
            {
                // Every period value yields a non-auxiliary node carrying its entry's identifiers
                // and data-entry flag.
                currentAspect = new AspectPeriodNode(taxonomy, dn, tableEnclosingLink, parent, order, false,
                    tupleOpenAspectNode.IdNode, tupleOpenAspectNode.IdParentNode, tupleOpenAspectNode.ForDataEntry);
                var constraintSet = new ConstraintSet(null);
                constraintSet.AddConstraint(tupleOpenAspectNode.Aspect);
                currentAspect.ConstraintSets.Add(constraintSet);
                currentAspect.FillLabels(tupleOpenAspectNode.Aspect);
                currentAspect.CreateSubtreeNodes(taxonomy, dn, tableEnclosingLink, currentAspect);
            }
        }

        return currentAspect;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Copies each label string of the period aspect into Labels, with the processor as source.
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
