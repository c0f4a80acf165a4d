/*
 * Records which aspects a formula filter covers instead of narrowing the facts themselves. The
 * constructor reads the filter resource's aspect names and its included and excluded dimension
 * names. It evaluates qname expressions once at that point. EvaluateFilter then merges these
 * lists, without duplicates, into the bound fact variable, or into every fact variable of the set
 * when none was given. It returns the input items untouched. The covered aspects and dimensions on
 * each fact variable are therefore shared state that later evaluation reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using Saxon.Api;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Formula.Filters
{
	public class AspectCoverFilter : Filter, IDimensionsCoverFilter, IAspectCoverFilter
	{
		/// <summary>
		/// Text of every descendant element named aspect, in document order and with duplicates
		/// kept.
		/// </summary>
		private List<string> aspectCovered;
		public override List<string> AspectCovered => aspectCovered;

		private bool isAspectIncludeAllDimensions;
		public bool IsAspectIncludeAllDimensions => isAspectIncludeAllDimensions;

		/// <summary>
		/// Evaluated qnameExpression results come first, then literal qname texts, because the two
		/// loops run in that order.
		/// </summary>
		private List<string> aspectIncludeDimension;
		public List<string> AspectIncludeDimension => aspectIncludeDimension;
		private List<string> aspectExcludeDimension;
		public List<string> AspectExcludeDimension => aspectExcludeDimension;
		private FactVariable factVariable;

		public AspectCoverFilter(Resource resource, DTS dts, FactVariable pfactVariable) : base(resource, dts)
		{
			aspectCovered = new List<string>();
			aspectExcludeDimension = new List<string>();
			aspectIncludeDimension = new List<string>();
			factVariable = pfactVariable;

			foreach (var aspect in resource.ResourceXElement.Descendants().Where((d) => { return d.Name.LocalName.Equals("aspect"); }))
			{

				aspectCovered.Add(aspect.Value);
			}

			// Each expression is evaluated here with no variable set, so it can only yield a value
			// that does not depend on fact variables.
			foreach (var dimension in resource.ResourceXElement.Descendants().Where((d) => { return d.Parent.Name.LocalName.Equals("dimension") && d.Name.LocalName.Equals("qnameExpression"); }))
			{
				string expr = dimension.Value;
				// Trimming and collapsing whitespace runs lets a qname split across lines, such as
				// "  a:b\n", be compared as "a:b".
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				aspectIncludeDimension.Add(EvaluateExpression<string>(expr, null, null, null));
			}
			foreach (var dimension in resource.ResourceXElement.Descendants().Where((d) => { return d.Name.LocalName.Equals("qname") && d.Parent.Name.LocalName.Equals("dimension"); }))
			{
				string expr = dimension.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				aspectIncludeDimension.Add(expr);
			}

			foreach (var excludeDimesion in resource.ResourceXElement.Descendants().Where((d) => { return d.Parent.Name.LocalName.Equals("excludeDimension") && d.Name.LocalName.Equals("qnameExpression"); }))
			{
				string expr = excludeDimesion.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				aspectExcludeDimension.Add(EvaluateExpression<string>(expr, null, null, null));
			}
			foreach (var excludeDimesion in resource.ResourceXElement.Descendants().Where((d) => { return d.Parent.Name.LocalName.Equals("excludeDimension") && d.Name.LocalName.Equals("qname"); }))
			{
				string expr = excludeDimesion.Value;
				expr = expr.TrimEnd().TrimStart();
				expr = Regex.Replace(expr, @"\s+", @" ");
				aspectExcludeDimension.Add(expr);
			}
		
		}

		/// <summary>
		/// Always returns itemsToFilter as given; the work is the side effect on the fact
		/// variables' covered-aspect lists.
		/// </summary>
		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			List<FactVariable> factVariablesToCheck = new List<FactVariable>();
			// A filter constructed with a null fact variable applies its coverage to every fact
			// variable in the variable set.
			if (factVariable != null)
			{
				factVariablesToCheck.Add(factVariable);
			}
			else
			{
				factVariablesToCheck.AddRange(variableSet.FactVariables);
			}

			foreach (var factVariable in factVariablesToCheck)
			{
				foreach (var item in AspectCovered)
				{
					if (!factVariable.AspectsCoveredInFilter.Contains(item))
					{
						factVariable.AspectsCoveredInFilter.Add(item);
					}
				}
				// Any explicit dimension, included or excluded, marks the whole dimensions aspect
				// as covered as well.
				if (aspectIncludeDimension.Any() || aspectExcludeDimension.Any())
				{
					if (!factVariable.AspectsCoveredInFilter.Contains("dimensions"))
					{
						factVariable.AspectsCoveredInFilter.Add("dimensions");
					}
				}

				foreach (var includeDimension in aspectIncludeDimension)
				{
					if (!factVariable.AspectIncludeDimension.Contains(includeDimension))
					{
						factVariable.AspectIncludeDimension.Add(includeDimension);
					}
				}

				foreach (var excludeDimension in aspectExcludeDimension)
				{
					if (!factVariable.AspectExcludeDimension.Contains(excludeDimension))
					{
						factVariable.AspectExcludeDimension.Add(excludeDimension);
					}
				}

				// With aspect "dimensions" and no dimension lists, all dimensions count as
				// covered, and the variable's include list is emptied. For example, a stale entry
				// a:d1 left by another filter is removed once this runs.
				if (!aspectIncludeDimension.Any() && !aspectExcludeDimension.Any() && AspectCovered.Contains("dimensions"))
				{
					isAspectIncludeAllDimensions = true;
					factVariable.IsAspectIncludeAllDimensions = true;
					factVariable.AspectIncludeDimension.Clear();
				}
			}


			return itemsToFilter;
		}
	}
}
