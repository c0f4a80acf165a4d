/*
 * Defines the axis node for the entity-identifier aspect; the constructor fixes AspectName to
 * "entityIdentifier". The factory builds exactly one node per call, passing createAuxNode through,
 * and neither enumerates open-aspect values nor builds a subtree itself.
 */
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Узел оси по идентификатору организации
/// </summary>
public class AspectEntityIdentifierNode : AspectNode
{
    #region Constructors

    protected AspectEntityIdentifierNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool createAuxNode = false, string idNode = null, string idParentNode = null,
        bool forDataEntry = false)
        : base(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode, idNode, idParentNode, forDataEntry)
    {
        this.AspectName = "entityIdentifier";
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Filters are loaded by the base constructor; no constraint set or label is added here.
    /// </summary>
    public static AspectEntityIdentifierNode CreateNode(IInformationProvider taxonomy, AspectNodeType dn,
        Link tableEnclosingLink, IParentChild parent, decimal order, bool createAuxNode = false)
    {
        var aspectEntityIdentifierNode = new AspectEntityIdentifierNode(taxonomy, dn, tableEnclosingLink, parent, order,
            createAuxNode);
        return aspectEntityIdentifierNode;
    }

    #endregion
}
