using System.Collections.Generic;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Linkbase;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
	 * This object represents a dr-s:has-hypercube relationship in an extended link
	 * provided in a taxonomy.  Additionally, it serves as the parent node for
	 * other DRS relationship objects to search a model through.
	 */
    public class HasHypercube:DRSRelationship
    {
        private Concept primaryItem;
        private Locator locatorPrimaryItem;
        private Hypercube hypercube;
        private List<Dimension> dimensions;
        private string contextElement;
        private string compositor;
        private bool summable;
        private bool closed;

        public Concept PrimaryItem
        {
            get { return primaryItem; }
            set { primaryItem = value; }
        }

        public Locator LocatorPrimaryItem
        {
            get { return locatorPrimaryItem; }
            set { locatorPrimaryItem = value; }
        }

        public Hypercube Hypercube
        {
            get { return hypercube; }
            set { hypercube = value; }
        }

        public List<Dimension> Dimensions
        {
            get { return dimensions; }
            set { dimensions = value; }
        }

        public string ContextElement
        {
            get { return contextElement; }
            set { contextElement = value; }
        }

        public string Compositor
        {
            get { return compositor; }
            set { compositor = value; }
        }

        public bool Summable
        {
            get { return summable; }
            set { summable = value; }
        }

        /// <summary>
        /// A bool here, while HypercubeDimension.Closed is a string.
        /// </summary>
        public bool Closed
        {
            get { return closed; }
            set { closed = value; }
        }

        /**
	 * @param compositor the compositor of the has-hypercube relationship.
	 */
       public HasHypercube(string compositor)
        {
            this.Compositor = compositor;
            this.dimensions = new List<Dimension>();
        }
    }
}
