/*
 * Pairs a display label with a taxonomy link whose Role it exposes. The hypercube list is created
 * empty on first access, so callers can add to it directly.
 */
using System.Collections.Generic;

using XbrlTaxonomyNet;

namespace XbrlConverter.Model.Tree
{
    public class TreePrDefRole
    {
        private List<TreeHypercube> hypercubes;

        public string Label { get; private set; }

        public string Role => TaxonomyLink.Role;

        public Link TaxonomyLink { get; private set; }


        public List<TreeHypercube> Hypercubes => hypercubes ?? (hypercubes = new List<TreeHypercube>());

        public TreePrDefRole(string label, Link taxonomyLink)
        {
            Label = label;
            TaxonomyLink = taxonomyLink;
        }
    }
}
