/*
 * Defines the axis node for the unit aspect; the constructor fixes AspectName to "unit". The
 * factory builds exactly one node per call with createAuxNode passed through, without enumerating
 * open unit values or building a subtree.
 */
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Узел оси по единице измерения
/// </summary>
public class AspectUnitNode : AspectNode
{
    #region Constructors

    protected AspectUnitNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool createAuxNode = false, string idNode = null, string idParentNode = null,
        bool forDataEntry = false)
        : base(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode, idNode, idParentNode, forDataEntry)
    {
        this.AspectName = "unit";
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// The base constructor still loads any aspect-node-filter arcs of the definition.
    /// </summary>
    public static AspectUnitNode CreateNode(IInformationProvider taxonomy, AspectNodeType dn,
        Link tableEnclosingLink, IParentChild parent, decimal order, bool createAuxNode = false)
    {
        var aspectEntityIdentifierNode =
            new AspectUnitNode(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode);
        return aspectEntityIdentifierNode;
    }

    #endregion
}
