/*
 * Groups the state for one role: the model, aspect nodes keyed by string for each of the Z, X and
 * Y axes, and one instance parser per axis.
 */
using System.Collections.Generic;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
    public class AspectTupleParsertMember
    {
        public string Role;
        public SModel SM;

        public Dictionary<string, List<AspectNode>> ListAspectNodeZ;
        public Dictionary<string, List<AspectNode>> ListAspectNodeX;
        public Dictionary<string, List<AspectNode>> ListAspectNodeY;

        public AspectTupleInstanceParser ParserZ;
        public AspectTupleInstanceParser ParserX;
        public AspectTupleInstanceParser ParserY;
    }
}
