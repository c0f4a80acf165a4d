using System.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
     * The DecoratedDomain object decorates a XbrlDomain model object from the
     * JAXP XBRLDOM API with methods that allow further traversal of this
     * relationship set.
     */
    public class Domain
    {
        private Concept concept;

        private Dimension parentDimension;

        public Concept Concept
        {
            get { return concept; }
            set { concept = value; }
        }

        public Dimension ParentDimension
        {
            get { return parentDimension; }
            set { parentDimension = value; }
        }

        /// <summary>
        /// Only stores the back-reference. The dimension's Domains list holds Concepts and is not
        /// updated here.
        /// </summary>
        public Domain(Concept concept, Dimension dimension)
        {
            this.concept = concept;
            this.parentDimension = dimension;
        }
    }
}
