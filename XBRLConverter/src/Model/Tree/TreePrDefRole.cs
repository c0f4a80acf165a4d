/*
 * Holds a definition role's label, its taxonomy link and the hypercubes found under it. Role reads
 * the link's role on each access. Hypercubes is created empty on first read, so callers add to the
 * returned list directly.
 */
using System.Collections.Generic;
using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model.Tree
{
    public class TreePrDefRole
    {
        private List<TreeHypercube> hypercubes;

        public string Label { get; private set; }
        public string Role
        {
            get
            {
                return TaxonomyLink.role;
            }

        }
        public Link TaxonomyLink { get; private set; }

        public List<TreeHypercube> Hypercubes { get { return hypercubes ?? (hypercubes = new List<TreeHypercube>()); } }

        public TreePrDefRole(string label, Link taxonomyLink)
        {
            Label = label;
            TaxonomyLink = taxonomyLink;
        }
    }
}
