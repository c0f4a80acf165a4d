using System.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
     * <p>Provides the model class required for a substitution group variation of
     * the 2.0 dimension-domain relationship. These are sourced from 1.0 Dimension
     * elements, 1.0 Domain locator elements, and Linkbase Definition files for
     * versions of XBRL Dimensions after 1.0</p>
     */
    public class DimensionDomain : DRSRelationship
    {

        /// <summary>
        /// There is no constructor, so Dimension and Domain start null. Usable starts false, which
        /// means an unassigned relationship reads as not usable.
        /// </summary>
        private Dimension dimension;

        /// <summary>
        /// A Domain wrapper, unlike DomainMember, whose ends are bare Concepts.
        /// </summary>
        private Domain domain;

        private bool usable;

        /**
	 * @return the parent dimension used to issue the domain search.
	 */
        public Dimension Dimension
        {
            get { return dimension; }
            set { dimension = value; }
        }
        /**
	 * @return the domain referenced by the dimension.
	 */
        public Domain Domain
        {
            get { return domain; }
            set { domain = value; }
        }
        /**
	 * @return whether or not the relationship is usable.
	 */
        public bool Usable
        {
            get { return usable; }
            set { usable = value; }
        }
    }
}
