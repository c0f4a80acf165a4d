using System.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
     * <p>Provides the model class required for a substitution group variation of
     * the 2.0 domain-member relationship. These are sourced from 1.0 domain
     * locator elements, 1.0 member locator elements, and Linkbase Definition files
     * for versions of XBRL Dimensions after 1.0.</p>
     */
    public class DomainMember:DRSRelationship 
    {
        private Concept domain;

        private Concept member;

        private bool usable;

        public Concept Domain
        {
            get { return domain; }
            set { domain = value; }
        }

        public Concept Member
        {
            get { return member; }
            set { member = value; }
        }

        public bool Usable
        {
            get { return usable; }
            set { usable = value; }
        }

        /// <summary>
        /// Usable is not set and starts false, so set it explicitly wherever the relationship is
        /// usable. No null checks are made on either concept.
        /// </summary>
        public DomainMember(Concept domain, Concept member)
        {
            this.Domain = domain;
            this.Member = member;
        }
    }
}
