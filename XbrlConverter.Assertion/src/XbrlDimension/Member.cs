using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Linkbase;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
     * A Member is an XML Element representing a member that does not occur in the
     * target context of a has-hypercube relationship.
     */
    public class Member
    {
        private Concept concept;

        private Domain domain;

        public Concept Concept
        {
            get { return concept; }
            set { concept = value; }
        }

        public Domain Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        /// <summary>
        /// Neither argument is checked for null, so a member may be built without a domain.
        /// </summary>
        public Member(Concept concept, Domain domain)
        {
            this.concept = concept;
            this.Domain = domain;
        }

        /**
         * Searches up the model to its' dimension object.
         * 
         * @return the dimension object that is the parent
         */
        private Dimension GetDimension()
        {
            return null;
        }

        /**
         * @return the domain object that is the parent.
         */
        private Domain GetDomain()
        {
            return null;
        }

        /**
         * Determines if the member contains a domain.
         */
        private bool HasDomain()
        {
            return false;
        }

        /**
         * Determines if the member is required to have any children members.  In
         * all situations in XBRL Dimensions, this will return false.
         */
        private bool IsAbstract()
        {
            return false;
        }
        /**
         * Determines if the member can be directly reported for primary reporting
         * elements.
         */
        private bool IsPrimary()
        {
            return false;
        }
    }
}
