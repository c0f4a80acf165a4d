using System.Collections.Generic;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Linkbase;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /** 
	 * A Consecutive Relationship Set represents a relationship set that is used
	 * to define implicit or explicit domain membership.  Each Consecutive
	 * Relationship Set may contain only one hasHypercube relationship (of which,
	 * there may be multiple in a DRS).  Under the domain of a hasHypercube
	 * relationship, the Consecutive Relationship Set may contain one or more
	 * hypercube-dimension relationships, dimension-domain relationship,
	 * dimension-default relationships, and domain-member relationships.
	 */
    public class ConsecutiveRelationshipsSet
    {
        /// <summary>
        /// A set holds a single hasHypercube relationship, while each of the other relationship
        /// kinds is a list.
        /// </summary>
        private HasHypercube hasHypercube;
        private List<HypercubeDimension> hypercubeDimensions;
        private List<DimensionDomain> dimensionDomains;
        private List<DimensionDefault> dimensionDefaults;
        private List<DomainMember> domainMembers;
        /// <summary>
        /// Members holds concepts kept apart from the DomainMembers relationships. Nothing here
        /// keeps the two in step.
        /// </summary>
        private List<Concept> members;

        public HasHypercube HasHypercube
        {
            get { return hasHypercube; }
            set { hasHypercube = value; }
        }

        public List<HypercubeDimension> HypercubeDimensions
        {
            get { return hypercubeDimensions; }
            set { hypercubeDimensions = value; }
        }

        public List<DimensionDomain> DimensionDomains
        {
            get { return dimensionDomains; }
            set { dimensionDomains = value; }
        }

        public List<DimensionDefault> DimensionDefaults
        {
            get { return dimensionDefaults; }
            set { dimensionDefaults = value; }
        }

        public List<DomainMember> DomainMembers
        {
            get { return domainMembers; }
            set { domainMembers = value; }
        }

        public List<Concept> Members
        {
            get { return members; }
            set { members = value; }
        }

        /// <summary>
        /// All lists start empty and HasHypercube stays null until assigned. Setters replace a list
        /// wholesale, and a null replacement is accepted.
        /// </summary>
        public ConsecutiveRelationshipsSet()
        {
            hypercubeDimensions = new List<HypercubeDimension>();
            dimensionDomains = new List<DimensionDomain>();
            dimensionDefaults = new List<DimensionDefault>();
            domainMembers = new List<DomainMember>();
            members = new List<Concept>();
        }
    }
}
