/*
 * Tree node for one definition role, labeled from that role. Expanding it adds one hypercube node
 * per hypercube of the role, each bound to the role's taxonomy link.
 */
using XBRLConverter.Model.Tree;

namespace XBRLConverter.Model.Tree
{
    public class TreeItemRole : TreeItem
    {
        private TreePrDefRole role;

        public TreeItemRole(ITreeInformationProvider informationProvider, TreePrDefRole role) : base(informationProvider)
        {
            this.role = role;
        }

        public string Role
        {
            get { return role.Role; }
        }

        public override string Label
        {
            get { return role.Label; }

        }

        public override void FillChildNodes()
        {
            // An empty Hypercubes list leaves this node with no children.
            foreach (var hc in role.Hypercubes)
            {
                var treeItemHypercube = new TreeItemHypercube(informationProvider, role.TaxonomyLink, hc);

                AddChild(treeItemHypercube);
            }
        }
    }
}
