using System.Collections.Generic;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// The shared base for unit filters, which report "unit" as their covered aspect.
    /// </summary>
    public abstract class UnitCoverFilter : Filter, IAspectCoverFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitCoverFilter"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="dTS">The d ts.</param>
        public UnitCoverFilter(Resource resource, DTS dTS) : base(resource, dTS)
        {
        }

        /// <summary>
        /// Gets the aspect cover.
        /// </summary>
        /// <value>
        /// The aspect cover.
        /// </value>
        private List<string> aspectCovered;
        /// <summary>
        /// The list is rebuilt on each read while Cover is set; when Cover is false the field is
        /// returned as it is, null unless an earlier read filled it.
        /// </summary>
        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string>() { "unit" };
                }
                return aspectCovered;
            }
        }
    }
}
