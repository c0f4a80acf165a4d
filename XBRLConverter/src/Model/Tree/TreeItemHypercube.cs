/*
 * Tree node for one hypercube under a definition link; its label and PI come from the wrapped
 * TreeHypercube. Expanding it starts the dimension member nesting with all of the hypercube's
 * dimensions. Opening filter settings reloads the children only when the provider reports a
 * change.
 */
using System.Linq;
using XBRLConverter.Model.Tree;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Dimension;

namespace XBRLConverter.Model.Tree
{
    public class TreeItemHypercube : TreeItem
    {
        private TreeHypercube hc;
        private Link taxonomyLink;

        public TreeItemHypercube(ITreeInformationProvider informationProvider, Link taxonomyLink, TreeHypercube hc) : base(informationProvider)
        {
            this.hc = hc;
            this.taxonomyLink = taxonomyLink;
        }

        public TreeHypercube Hypercube
        {
            get { return hc; }
        }

        public IConcept PI
        {
            get { return hc.PI; }
        }

        public override string Label
        {
            get
            {
                return hc.Label;
            }
        }

        public override void FillChildNodes()
        {
            // The order of Values decides which dimension forms the first level below this node.
            var hcds = hc.Hypercube.HypercubeDimensions.Values.ToList();
            TreeItemDimMember.FillChildDimMemberNodes(informationProvider, taxonomyLink, this, hcds, this);
        }

        public override bool CanOpenFilterSetings
        {
            get { return true; }
        }

        public override void OpenFilterSetings()
        {
            if (informationProvider.OpenFilterSetings(hc))
            {
                ReloadChildren();
            }
        }
    }
}
