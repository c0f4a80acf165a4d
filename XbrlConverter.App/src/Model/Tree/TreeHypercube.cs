/*
 * Pairs one primary item concept and its label with the hypercube an all arc links it to, and
 * creates a single TreeFilter for the pair on the first read of Filter, reusing it afterwards.
 */
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model.Tree
{
    public class TreeHypercube
    {
        private TreeFilter filter;


        public TreeHypercube(string label, IConcept pI, Hypercube hypercube)
        {
            Label = label;
            PI = pI;
            Hypercube = hypercube;
        }

        public string Label { get; private set; }
        public IConcept PI { get; private set; }
        public Hypercube Hypercube { get; private set; }

        public TreeFilter Filter => filter ?? (filter = new TreeFilter(this, true));
    }
}
