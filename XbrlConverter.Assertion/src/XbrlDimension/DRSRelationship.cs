using System;
using System.Linq;
using XbrlConverter.Assertion.Linkbase;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /** 
	 * A DRS Relationship represents a relationship between two concepts from a
	 * XbrlLink representation based on the XBRL Dimension Specification.
	 */
    public class DRSRelationship
    {
        private string sourceRole;

        /// <summary>
        /// A Uri, while SourceRole and EffectiveRole are strings. Compare roles through one common
        /// type.
        /// </summary>
        private Uri targetRole;

        private string effectiveRole;

        private Arc arcCR;

        /**
	 * @return the sourceRole
	 */
        public virtual string SourceRole
        {
            get { return sourceRole; }
            set { sourceRole = value; }
        }

        /**
         * The TargetRole in Dimension 1.0, may be both a source and target role,
         * (like the effectiveRole) which leads to ambiguity when searching up or
         * down a network of relationships. For DRM 1.0, this *must* be defined as
         * the role of an ending relationship - HasHypercube or Dimension
         * relationship. Otherwise, all models built off of this same base will
         * have to override this behavior (like the DimensionRelationshipImpl), and
         * add duplicates of each type of model element - or, the implementation
         * will end up doing something just as bad.
         * 
         * @return the targetRole
         */
        public Uri TargetRole
        {
            get { return targetRole; }
            set { targetRole = value; }
        }

        public string EffectiveRole
        {
            get { return effectiveRole; }
            set { effectiveRole = value; }
        }
        public Arc ArcCR
        {
            get { return arcCR; }
            set { arcCR = value; }
        }
    }
}
