/*
 * Tree nodes for dimension members, where each level of the tree expands one more hypercube
 * dimension. FillChildDimMemberNodes takes the first remaining dimension and adds one child for
 * each of its members. Each child carries the dimensions still left to expand. When no dimensions
 * remain, the node's children become the concept nodes under the hypercube's PI concept. A node's
 * label is computed on first use and then cached.
 */
using System.Collections.Generic;
using System.Linq;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Model.Tree
{
    public class TreeItemDimMember : TreeItem
    {
        private DimensionMember mem;
        private Link taxonomyLink;
        private TreeItemHypercube treeItemHypercube;
        private IList<HypercubeDimension> unpopuletedDimensions;
        private string label;

        public TreeItemDimMember(ITreeInformationProvider informationProvider, Link taxonomyLink, 
                DimensionMember mem, TreeItemHypercube treeItemHypercube,
                IList<HypercubeDimension> unpopuletedDimensions)
            : base(informationProvider)
        {
            this.mem = mem;
            this.taxonomyLink = taxonomyLink;
            this.treeItemHypercube = treeItemHypercube;
            // The list is copied, so later changes to the caller's list don't alter this node's
            // remaining dimensions.
            this.unpopuletedDimensions = new List<HypercubeDimension>(unpopuletedDimensions);

        }

        /// <summary>
        /// An empty-string result is cached as well, so the lookup runs at most once.
        /// </summary>
        public override string Label => label ?? (label = GetLabel());

        public DimensionMember Member { get => mem; set => mem = value; }

        private string GetLabel()
        {
            if (mem is DimensionTypedMember t)
            {
                return t.Name;
            }
            else if (mem is DimensionExplicitMember e)
            {
                IConcept concept = informationProvider.Taxonomy.GetConceptByQname(e.Qname);
                // The label uses the Russian label for the member's own link role, or the taxonomy
                // link's role when the member has no link; if no label is found, the result is "".
                return informationProvider.Taxonomy.GetConceptLabelByHrefForRole(concept.href, e.Link?.Role ?? 
                    taxonomyLink?.Role, "ru")?.FirstOrDefault() ?? "";
            }
            return "";
        }

        public static void FillChildDimMemberNodes(ITreeInformationProvider informationProvider, Link taxonomyLink, TreeItemHypercube treeItemHypercube, IList<HypercubeDimension> unpopuletedDimensions, TreeItem treeItem)
        {
            if (unpopuletedDimensions.Count > 0)
            {
                HypercubeDimension dim = unpopuletedDimensions.FirstOrDefault();
                // With dimensions [A, B, C], each member of A gets a child node carrying [B, C];
                // at the next level, each member of B carries [C]; after C, concepts follow.
                List<HypercubeDimension> lstDimsLeft = unpopuletedDimensions.Where(p => p != dim).ToList();
                var dims = informationProvider.GetDimensionMembers(treeItemHypercube.Hypercube, dim);
                foreach (DimensionMember dimMember in dims)
                {
                    treeItem.AddChild(new TreeItemDimMember(informationProvider, taxonomyLink, dimMember, treeItemHypercube, lstDimsLeft));
                }
            }
            else
            {
                TreeItemConcept.FillChildConceptNodes(informationProvider, taxonomyLink, treeItemHypercube.PI, treeItem);
            }
        }

        public override void FillChildNodes()
        {
            FillChildDimMemberNodes(informationProvider, taxonomyLink, treeItemHypercube, unpopuletedDimensions, this); 
        }
    }
}
