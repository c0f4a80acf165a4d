/*
 * Models an XBRL dimension around its Concept: its domains, its members, ordered key/concept pairs
 * for domain members, a default member and, for typed dimensions, the typed schema element. The
 * constructor classifies the dimension as typed or explicit from the concept's typed-domain
 * reference. GetName lazily builds and caches the concept's qualified name. containsDomainMember
 * scans the pair list. Equals and GetHashCode let dimensions serve as set or dictionary keys, with
 * equality depending on the concept, the typed flag, the ordered pairs and the typed element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Linkbase;
using System.Xml.Schema;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
     * The DecoratedDimension object wraps a xbrldt:dimension-Item element to
     * provide more sophisticated methods for obtaining all domain-members of
     * the item.
     */
    public class Dimension : ICloneable
    {
        /// <summary>
        /// Set by the constructor to "typedDimension" or "explicitDimension", though the public
        /// setter can replace it.
        /// </summary>
        private string dimensionType;

        private Concept concept;

        private List<Concept> domains;

        private List<Concept> members;

        /// <summary>
        /// Pairs of a key string and a concept. Equals compares this list pair by pair, in order.
        /// </summary>
        private List<KeyValuePair<string, Concept>> domainMemberSet;

        private Concept defaultConcept;
        
        private string defaultDimensionRole;

        private Arc defaultDimensionArc;

        // typed field support
        private bool typed;
        /// <summary>
        /// Schema element of a typed dimension; it is null by default and is compared in Equals.
        /// </summary>
        private XmlSchemaElement typedElement;

        /// <summary>
        /// Cache for GetName; it stays null until the first call.
        /// </summary>
        private System.Xml.Linq.XName qName;

        /**
	 * ExplicitDimension or TypedDimension.
	 * 
	 * @return the dimensionType of this decorated dimension.
	 */
        public string DimensionType
        {
            get { return dimensionType; }
            set { dimensionType = value; }
        }

        public Concept Concept
        {
            get { return concept; }
            private set { concept = value; }
        }

        public List<Concept> Domains
        {
            get { return domains; }
            set { domains = value; }
        }

        public List<Concept> Members
        {
            get { return members; }
            set { members = value; }
        }
       
        public List<KeyValuePair<string, Concept>> DomainMemberSet
        {
            get { return domainMemberSet; }
            set { domainMemberSet = value; }
        }

        public Concept DefaultConcept
        {
            get { return defaultConcept; }
            set { defaultConcept = value; }
        }

        public string DefaultDimensionRole
        {
            get { return defaultDimensionRole; }
            set { defaultDimensionRole = value; }
        }

        public Arc DefaultDimensionArc
        {
            get { return defaultDimensionArc; }
            set { defaultDimensionArc = value; }
        }

        public bool Typed
        {
            get { return typed; }
            set { typed = value; }
        }

        public XmlSchemaElement TypedElement
        {
            get { return typedElement; }
            set { typedElement = value; }
        }
     
        /// <summary>
        /// concept must not be null, because its TypedDomainRef is read at once. A non-empty
        /// TypedDomainRef makes the type "typedDimension", otherwise "explicitDimension". The Typed
        /// flag stays false either way until it is set through its property.
        /// </summary>
        public Dimension(Concept concept)
        {
            this.concept = concept;

            this.domains = new List<Concept>();
            this.domainMemberSet = new List<KeyValuePair<string, Concept>>();
            this.Members = new List<Concept>();
            typed = false;
            typedElement = null;
            if (!string.IsNullOrEmpty(concept.TypedDomainRef))
            {
                this.dimensionType = "typedDimension";
            }
            else
            {
                this.dimensionType = "explicitDimension";
            }
        }

        public System.Xml.Linq.XName GetName()
        {
            if (qName == null)
            {
                // For namespace N and name "Axis" the result is {N}Axis. After it is built once,
                // the cached name is returned on every later call.
                System.Xml.Linq.XName name = ((System.Xml.Linq.XNamespace)this.concept.Qname.Namespace) + this.concept.Name;
                this.qName = name;
            }
            return this.qName;
        }

        public virtual object Clone()
        {
            //  A shallow copy copies all of the member field values.
            //  This works well if the values are immutable
            return this.MemberwiseClone();
        }

        /**
         * Searches for explicit domain-member arcs or hasHypercube all arcs.
         * 
         * @param domainMember the source concept.
         */
        public virtual bool containsDomainMember(Concept domainMember, bool usable)
        {
            // Linear scan that compares each pair's concept with == and ignores the keys; an empty
            // pair list returns false.
            IEnumerator<KeyValuePair<string, Concept>> domainMemberSet = this.domainMemberSet.GetEnumerator();
            while (domainMemberSet.MoveNext())
            {
                KeyValuePair<string, Concept> pair = domainMemberSet.Current;

				if (pair.Value == domainMember) {
					return true;
				}
            }
            return false;
        }

		public override bool Equals(object obj) {
			if(this == obj) {
				return true;
            }
			if(!(obj is Dimension)) {
				return false;
            }
			Dimension other = (Dimension) obj;
			if(this.typed != other.typed || this.concept != other.concept) {
				return false;
            }
			// SequenceEqual checks the length and then each pair in order, comparing keys and
			// concepts by default equality, so the same pairs in a different order make two
			// dimensions unequal.
			if(!this.domainMemberSet.SequenceEqual(other.domainMemberSet)) {
				return false;
            }
			// When this side has a typed element, equality defers to that element's Equals;
			// otherwise the other side must have none either.
			if(this.typedElement!=null) {
				return this.typedElement.Equals(other.typedElement);
            } else {
				return other.typedElement==null;
            }
		}

		public override int GetHashCode() {
			// The hash depends only on the concept, so dimensions that differ only in members or
			// typed element land on the same hash and are told apart by Equals.
			return this.concept.GetHashCode();
		}
    }
}
