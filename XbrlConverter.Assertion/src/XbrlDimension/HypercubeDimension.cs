using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
     * <p>Provides the model class required for a substitution group variation of
     * the 2.0 hypercube-dimension relationship. These are sourced from 1.0
     * HasHypercube elements, 1.0 Dimension locator elements, and 1.0 Axis
     * locator elements.</p>
     */
    public class HypercubeDimension : DRSRelationship
    {
        private Hypercube hypercube;

        private Dimension dimension;

        /// <summary>
        /// A string, while the inherited TargetRole is a Uri.
        /// </summary>
        private string arcRole;

        private string closed;

        private bool summable;

        /**
         * @return the hypercube that is the source of this relationship.
         */
        public Hypercube Hypercube
        {
            get { return hypercube; }
            set { hypercube = value; }
        }
        /**
         * @return the target of is the relationship.
         */
        public virtual Dimension Dimension
        {
            get { return dimension; }
            set { dimension = value; }
        }
        
        /**
         * @return the role that defines this relationship, to be used for the
         *         HypercubeDimension's sourceRole property
         */
        public string ArcRole
        {
            get { return arcRole; }
            set { arcRole = value; }
        }
        /**
         * @return the closed
         */
        public string Closed
        {
            // Held as a string, not a bool as in HasHypercube, so parse it before testing.
            get { return closed; }
            set { closed = value; }
        }
        /**
         * @return the summable
         */
        public bool Summable
        {
            get { return summable; }
            set { summable = value; }
        }

        /// <summary>
        /// Sets nothing: Hypercube, Dimension, ArcRole and Closed start null, and Summable starts
        /// false.
        /// </summary>
        public HypercubeDimension()
        {
        }


        /**
        * This is a bit of a hack to provide removal and addition of dimensions to
        * the TaxonomyImplementation
        * 
        * @param dimension a Dimension for the HypercubeDimension to reference.
        */
        public virtual void addDimension(Dimension dimension) { }

        /**
        * Used by the dimension class to obtain a set of domainMember domains from
        * all dimension implementations while searching for a dimension tree.  <p>
        * 
        * The return Hashtable maps Keys of areas that the DomainMember is
        * associated within (including the effectiveRole and the linkname +
        * linkId), to a Pair., provides the Pair in the Vector (back position) in
        * order, and the an XMLSchemaElementthe domain concept in the first
        * position.
        *
        * @param dimension the XMLSchemaElement dimension element whose domain
        *            domain to search within.
        * @return a hashtable mapping role/linkname keys to a vector of alternating
        *         Pair and Document XMLSchemaElements. n is odd
        *         values are always Pair's. n is even values are Concepts.
        */
        public virtual List<KeyValuePair<string, Concept>> getDimensionDomain(Concept dimension) { return null; }
        
        /**
        * This searches the model for dimensions.
        * 
        * @param dimension the XMLSchemaElement dimension to search for.
        * @return true if the model contains the dimension.
        */
        public virtual bool containsDimension(Concept dimension) { return false; }

        /**
		* This searches the model for a dimension/domainMember combination
		* 
		* @param dimension
		*            the XMLSchemaElement dimension to search within.
		* @param domainMember
		*            the XMLSchemaElement structure to search for as a
		*            Dimension Domain Member.
		* @return true if the model contains the dimension,domainMember
		*         combination
		*/
        public virtual bool containsDimensionDomain(Concept dimension, Concept domainMember) { return false; }

        /// <summary>
        /// This version returns false for every pair.
        /// </summary>
        public virtual bool containsUsableDimensionDomain(Concept dimension, Concept domainMember) { return false; }

        /// <summary>
        /// This version leaves Hypercube unchanged.
        /// </summary>
        public virtual void addHypercube(Hypercube newCube) { }

        /// <summary>
        /// Returns an empty string, so printing or logging one shows no identifying text.
        /// </summary>
        public override string ToString() { return ""; }

        /// <summary>
        /// Returns null unless overridden, so callers must handle a null dimension.
        /// </summary>
        public virtual Dimension GetDimension(Concept dimensionElement)
        {
            return null;
        }
           
    }
}
