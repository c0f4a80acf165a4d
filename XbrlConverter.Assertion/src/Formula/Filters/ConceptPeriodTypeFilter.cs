/*
 * Keeps facts whose concept period type string equals the filter's periodType attribute exactly,
 * or differs from it when Complement is set.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public class ConceptPeriodTypeFilter : ConceptCoverFilter
	{
		private string periodType;
		public string PeriodType
		{
			get
			{
				return periodType;
			}
			set
			{
				periodType = value;
			}
		}

		public ConceptPeriodTypeFilter(Resource resource, DTS dts) : base(resource, dts)
		{
			// A missing attribute yields an empty string, so with Complement off no fact passes
			// unless its PeriodTypeString is empty.
			periodType = (string)resource.ResourceXElement.Attribute(XName.Get("periodType")) ?? string.Empty;
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			this.dts = dts;
			List<FactItem> toReturn = new List<FactItem>();
			foreach (FactItem item in itemsToFilter)
			{
				if (Complement)
				{
					// The comparison is ordinal and case-sensitive, so "Duration" does not match
					// "duration".
					if (!item.Concept.PeriodTypeString.Equals(PeriodType))
					{
						toReturn.Add(item);
						continue;
					}
				}
				else
				{
					if (item.Concept.PeriodTypeString.Equals(PeriodType))
					{
						toReturn.Add(item);
						continue;
					}
				}
			}

			return toReturn;
		}
	}
}
