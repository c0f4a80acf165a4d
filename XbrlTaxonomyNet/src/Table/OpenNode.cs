using XbrlTaxonomyNet.XML.xbrl_org_2014_table;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Open node: an aspect node, whose values come from the information provider, or an empty filler
/// that keeps the header rows balanced.
/// </summary>
public class OpenNode : Node
{
    protected OpenNode(IParentChild parent)
        : base(parent)
    {
    }

    protected OpenNode(IInformationProvider taxonomy, AspectNodeType dn, Link tableEnclosingLink, IParentChild parent,
        decimal order, bool forDataEntry)
        : base(taxonomy, dn, tableEnclosingLink, parent, order)
    {
        ForDataEntry = forDataEntry;
    }

    public bool EmptyNode { get; protected set; }

    /// <summary>
    /// Empty filler node under parent, placed before its siblings.
    /// </summary>
    public static OpenNode CreateEmptyNode(IParentChild parent)
    {
        return new OpenNode(parent) { EmptyNode = true, Order = decimal.MinValue };
    }

    public OpenNode CreateEmptyNode()
    {
        return CreateEmptyNode(this);
    }
}
