/*
 * A plain holder with no behavior. For one Role it groups an SModel and, for each of the Z, X and
 * Y axes, a list of aspect nodes and an AspectTupleInstanceParser.
 */
using CommonServiceLocator;
using System.Collections.Generic;
using XBRLConverter.Instance;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{
    public class AspectTupleParsertMember
    {
        public string Role;
        public SModel SM;
        public List<AspectNode> ListAspectNodeZ;
        public List<AspectNode> ListAspectNodeX;
        public List<AspectNode> ListAspectNodeY;

        public AspectTupleInstanceParser ParserZ;
        public AspectTupleInstanceParser ParserX;
        public AspectTupleInstanceParser ParserY;
    }
}
