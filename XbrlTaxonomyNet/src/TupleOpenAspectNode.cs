/*
 * Candidate value for an open aspect, holding the aspect, a node id, an optional parent node id
 * and a data-entry flag; GetOpenAspects fills it with a new GUID and no parent.
 */
using XbrlTaxonomyNet.Aspect;

namespace XbrlTaxonomyNet
{
    public class TupleOpenAspectNode
    {
        public TupleOpenAspectNode(Aspect.Aspect aspect, string idNode = null, string idParentNode = null, bool forDataEntry = false)
        {
            this.Aspect = aspect;
            this.IdNode = idNode;
            this.IdParentNode = idParentNode;
            this.ForDataEntry = forDataEntry;
        }

        public Aspect.Aspect Aspect { get; set; }

        public string IdNode { get; set; }

        public string IdParentNode { get; set; }

        public bool ForDataEntry { get; set; }
    }
}
