/*
 * Tree node for one hypercube. Its label comes from the TreeHypercube, and its PI concept is
 * exposed for the concept nodes at the leaves. Expanding it starts the dimension-member expansion
 * with all of the hypercube's dimensions, in the order the dimension dictionary enumerates them.
 * When the provider reports that the filter settings were changed, the children are reloaded.
 */
using System.Collections.Generic;
using System.Linq;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model.Tree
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

        public TreeHypercube Hypercube => hc;

        public IConcept PI => hc.PI;

        public override string Label => hc.Label;

        public override void FillChildNodes()
        {
            List<HypercubeDimension> dims = hc.Hypercube.HypercubeDimensions.Values.ToList();
            TreeItemDimMember.FillChildDimMemberNodes(informationProvider, taxonomyLink, this, dims, this);
        }

        public override bool CanOpenFilterSetings => true;

        public override void OpenFilterSetings()
        {
            if (informationProvider.OpenFilterSetings(hc))
            {
                ReloadChildren();
            }
        }

    }
}
