namespace XbrlConverter.Model.Tree
{
    /// <summary>
    /// Tree node for a role. Its children are one hypercube node for each hypercube listed on the
    /// role, and each gets the role's taxonomy link, which descendant nodes use for label roles and
    /// concept nodes.
    /// </summary>
    public class TreeItemRole : TreeItem
    {
        private TreePrDefRole role;

        public TreeItemRole(ITreeInformationProvider informationProvider, TreePrDefRole role) : base(informationProvider)
        {
            this.role = role;
        }

        public string Role => role.Role;

        public override string Label => role.Label;

        public override void FillChildNodes()
        {
            foreach(TreeHypercube hc in role.Hypercubes)
            {
                TreeItemHypercube item = new TreeItemHypercube(informationProvider, role.TaxonomyLink, hc);
                AddChild(item);
            }
        }
    }
}
