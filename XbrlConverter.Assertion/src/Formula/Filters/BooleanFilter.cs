/*
 * Base for filters that combine sub-filters, holding the arcs to them, the sub-filter list and a
 * label. It reports dependence on a fact variable's value when any sub-filter does.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public abstract class BooleanFilter : Filter
	{
		private string factVariableLabel;
		public string FactVariableLabel
		{
			get
			{
				return factVariableLabel;
			}
			set
			{
				factVariableLabel = value;
			}
		}
		private List<Linkbase.Arc> booleanFilterArcs;
		public List<Linkbase.Arc> BooleanFilterArcs
		{
			get
			{
				return booleanFilterArcs;
			}
			set
			{
				booleanFilterArcs = value;
			}
		}

		private List<Filter> subFilters;
		public List<Filter> SubFilters
		{
			get
			{
				return subFilters;
			}
			set
			{
				subFilters = value;
			}
		}

		/// <summary>
		/// Cache flag: the OR over SubFilters is computed on the first read only, so sub-filters
		/// added afterwards are not reflected.
		/// </summary>
		private bool isDependOnFactVariableValueSet;
		private bool isDependOnFactVariableValue;
		public override bool DependOnFactVariableValue
		{
			get
			{
				// With no sub-filters the cached result stays false.
				if (!isDependOnFactVariableValueSet)
				{
					foreach (var filter in SubFilters)
					{
						isDependOnFactVariableValue = isDependOnFactVariableValue || filter.DependOnFactVariableValue;
					}
					isDependOnFactVariableValueSet = true;
				}

				return isDependOnFactVariableValue;
			}
		}

		public BooleanFilter(Resource resource, DTS dts) : base(resource, dts)
		{
			BooleanFilterArcs = new List<Linkbase.Arc>();
			subFilters = new List<Filter>();
		}
	}
}
