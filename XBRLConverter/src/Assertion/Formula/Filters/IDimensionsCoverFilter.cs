/*
 * Adds separate lists of dimensions to include and to exclude on top of the covered aspects.
 */
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Taxonomy;
using System.Web;
using System.Collections.Generic;
using XBRLConverter.Assertion.Linkbase;

namespace XBRLConverter.Assertion.Formula.Filters {
    public interface IDimensionsCoverFilter : IAspectCoverFilter {
        List<string> AspectExcludeDimension {
            get;
        }
        List<string> AspectIncludeDimension {
            get;
        }
    }
}
