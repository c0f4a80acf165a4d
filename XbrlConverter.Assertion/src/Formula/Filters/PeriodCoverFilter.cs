/*
 * Base for the period filters. It reports "period" as the covered aspect while Cover is set. When
 * Cover is false it returns the stored list as is, which stays null until a read with Cover set
 * fills it.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System.Collections.Generic;
using Linkbase;
using Taxonomy;

public abstract class PeriodCoverFilter : Filter, IAspectCoverFilter
{
    private List<string> aspectCovered;
    public PeriodCoverFilter(Resource resource, DTS dTS) : base(resource, dTS)
    {
    }
    public override List<string> AspectCovered
    {
        get
        {
            if (this.Cover)

            {
                this.aspectCovered = ["period"];
            }

            return this.aspectCovered;
        }
    }
}
