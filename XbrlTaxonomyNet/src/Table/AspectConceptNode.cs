using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Узел оси по концепту
/// </summary>
public class AspectConceptNode : AspectNode
{
    protected AspectConceptNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink,
        IParentChild parent, decimal order, bool createAuxNode = false)
        : base(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode, null, null, false)
    {
        this.AspectName = "concept";
    }

    /// <summary>
    /// Builds a single node with no open-value expansion.
    /// </summary>
    public static AspectConceptNode CreateNode(IInformationProvider taxonomy, AspectNodeType dn,
        Link tableEnclosingLink, IParentChild parent, decimal order, bool createAuxNode = false)
    {
        return new AspectConceptNode(taxonomy, dn, tableEnclosingLink, parent, order, createAuxNode);
    }
}
