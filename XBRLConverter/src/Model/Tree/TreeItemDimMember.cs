/*
 * Builds tree nodes that nest a hypercube's dimensions one level at a time. Each node carries the
 * dimensions not yet expanded. Expanding it lists the members of the first of those, and each
 * child gets the rest. Once none remain, expansion switches to concept nodes for the hypercube's
 * PI. A label comes from a typed member's name, or from the first taxonomy label of an explicit
 * member's concept, and is cached.
 */
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Model.Tree;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Dimension;

namespace XBRLConverter.Model.Tree
{
    public class TreeItemDimMember : TreeItem
    {
        private DimensionMember mem;
        private Link taxonomyLink;
        private TreeItemHypercube treeItemHypercube;
        private IList<HypercubeDimension> unpopuletedDimensions;
        private string label;

        public TreeItemDimMember(ITreeInformationProvider informationProvider, Link taxonomyLink, DimensionMember mem, TreeItemHypercube treeItemHypercube, IList<HypercubeDimension> unpopuletedDimensions) : base(informationProvider)
        {
            this.mem = mem;
            this.taxonomyLink = taxonomyLink;
            this.treeItemHypercube = treeItemHypercube;
            // Copied so that later changes to the caller's list do not alter the dimensions this
            // node still has to expand.
            this.unpopuletedDimensions = new List<HypercubeDimension>(unpopuletedDimensions);
        }

        public override string Label
        {
            // An empty label is not null, so it is cached too, and GetLabel runs once per node.
            get { return label ?? (label = GetLabel()); }
        }

        public DimensionMember Member
        {
            get { return mem; }
            set { mem = value; }
        }

        private string GetLabel()
        {
            if (mem is DimensionTypedMember)
            {
                return ((DimensionTypedMember)mem).Name;
            }

            if (mem is DimensionExplicitMember)
            {
                var qname = ((DimensionExplicitMember)mem).Qname;

                var concept = informationProvider.Taxonomy.GetConceptByQname(qname);
                // Uses an empty string when the concept has no label.
                return informationProvider.Taxonomy.GetConceptLabelByHref(concept.href).FirstOrDefault() ?? "";
            }

            return "";
        }

        /// <summary>
        /// Example: with dimensions [A, B], the hypercube gets A's members, each carrying [B]. Each
        /// of those gets B's members carrying [], and those then get concept nodes.
        /// </summary>
        public static void FillChildDimMemberNodes(ITreeInformationProvider informationProvider, Link taxonomyLink, TreeItemHypercube treeItemHypercube, IList<HypercubeDimension> unpopuletedDimensions, TreeItem treeItem)
        {
            if (unpopuletedDimensions.Count > 0)
            {
                var dim = unpopuletedDimensions.FirstOrDefault();
                // Removes every entry equal to dim, so a dimension listed twice is dropped in one
                // step.
                var listHypercubeDimensions = unpopuletedDimensions.Where(p => p != dim).ToList();

                foreach (var variableMember in informationProvider.GetDimensionMembers(treeItemHypercube.Hypercube, dim))
                {
                    treeItem.AddChild(new TreeItemDimMember(informationProvider, taxonomyLink, variableMember, treeItemHypercube, listHypercubeDimensions));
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
