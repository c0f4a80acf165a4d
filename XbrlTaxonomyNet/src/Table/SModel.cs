using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Structural model of the tables defined in the links of one role: a TableSet for each table
/// resource found there.
/// </summary>
public class SModel : IParentChild
{
    private IParentChild _parentNode;

    private List<IParentChild> _children;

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

    public SModel(IInformationProvider taxonomy, string role, IParentChild parent = null)
    {
        parent?.AddChild(this);
        var links = taxonomy.Taxonomy.GetTaxonomyLinkByRole(role);
        foreach (var table in taxonomy.Taxonomy.FindElementsOfType<XML.xbrl_org_2014_table.tabletype>(links))
        {
            // TableSet attaches itself to this model.
            new TableSet(taxonomy, table.Item1, (Resource)table.Item2.Item1, table.Item2.Item2, this);
        }
    }

    public List<TableSet> TableSets => Children.OfType<TableSet>().ToList();

    /// <summary>
    /// Table model of every table set; with a filter the axes it names are left out.
    /// </summary>
    public tableModel GetTM(Predicate<Axis> axisFilter = null)
    {
        return new tableModel() { tableSet = TableSets.Select(p => p.GetTM(axisFilter)).ToArray() };
    }

    /// <summary>
    /// Open aspect nodes of the axis: each node's template open aspect node (ChildOpenAspectNode)
    /// with the other aspect nodes under that node. The nodes made for the template's own values
    /// are left out: callers read every listed node as one more aspect of a row or column.
    /// </summary>
    public Dictionary<AspectNode, List<AspectNode>> GetListOpenAspectNodes(Axis axis)
    {
        var result = new Dictionary<AspectNode, List<AspectNode>>();

        void Walk(IParentChild node)
        {
            if (node is IChildNodeOpenAspect openAspectParent && openAspectParent.ChildOpenAspectNode != null)
            {
                if (!result.TryGetValue(openAspectParent.ChildOpenAspectNode, out var values))
                    result.Add(openAspectParent.ChildOpenAspectNode, values = new List<AspectNode>());
                values.AddRange(node.Children.OfType<AspectNode>().Where(p => p.AspectName != openAspectParent.ChildOpenAspectNode.AspectName).Except(values));
            }
            foreach (var child in node.Children)
                Walk(child);
        }

        foreach (var table in TableSets.SelectMany(p => p.Tables))
            foreach (var breakdown in table.Bd[axis])
                Walk(breakdown);

        return result;
    }
}
