using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
	 * The concrete implementation of of a XbrlHypercube provided by the JAXP
	 * XBRLDOM API.
	 */
    public class Hypercube
    {
        private Concept concept;

        /// <summary>
        /// Has no setter: the concept is fixed by the constructor and never replaced here.
        /// </summary>
        public virtual Concept Concept
        {
            get { return concept; }
        }

        public Hypercube(Concept concept)
        {
            this.concept = concept;

        }
    }
}
