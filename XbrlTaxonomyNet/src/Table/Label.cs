namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Header label of a table, breakdown or node.
/// </summary>
public class Label
{
    public string Value { get; set; }

    public string Role { get; set; }

    public string Lang { get; set; }

    public LabelSourceEnum Source { get; set; }
}
