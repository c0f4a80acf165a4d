using System.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.XbrlDimension
{
    /**
     * <p>Provides the model class required for a substitution group variation of
     * the 2.0 dimension-default relationship. These are sourced from 1.0 Dimension
     * Item elements, 1.0 Axis locator elements, and Linkbase Definition files for
     * versions of XBRL Dimensions after 1.0</p>
     */
    public class DimensionDefault:DRSRelationship
    {
        /// <summary>
        /// There is no constructor, so Dimension and DefaultValue are null until assigned.
        /// DefaultValue is a bare Concept, not a Domain wrapper.
        /// </summary>
        private Dimension dimension;

        private Concept defaultValue;

        public Dimension Dimension
        {
            get { return dimension; }
            set { dimension = value; }
        }

        public Concept DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
    }
}
