/*
 * Base for concept filters, which report the concept aspect as covered when Cover is set.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public abstract class ConceptCoverFilter : Filter, IAspectCoverFilter
	{
		private List<string> aspectCovered;
		public override List<string> AspectCovered
		{
			get
			{
				// A fresh one-item list is created on each read while Cover is true. Otherwise the
				// last stored list is returned, or null if Cover was never true at read time.
				if (Cover)
					aspectCovered = new List<string>() { "concept" };
				return aspectCovered;
			}
		}

		public ConceptCoverFilter(Resource resource, DTS dTS) : base(resource, dTS)
		{
		}
	}
}
