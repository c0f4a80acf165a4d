using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlTaxonomyNet.Table;

/// <summary>
/// Aspect values a node imposes on its cells, under one tag (null for the untagged set).
/// </summary>
public class ConstraintSet
{
    public ConstraintSet(string tag)
    {
        Tag = tag;
    }

    public string Tag { get; private set; }

    public List<constrainttype> Constraints { get; } = new List<constrainttype>();

    public void AddConstraint(Aspect.Aspect aspect)
    {
        Constraints.Add(new constrainttype()
        {
            aspect = aspect.Name,
            tag = Tag,
            value = new valuetype() { Any = aspect.Value },
        });
    }
}
