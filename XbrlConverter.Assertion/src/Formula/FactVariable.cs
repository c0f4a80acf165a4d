/*
 * Models a fact variable read from a formula resource. The constructor reads its nils, matches and
 * fallbackValue attributes and keeps its extended link, while filters and filter arcs are attached
 * afterwards through the public lists. SetFilterCover merges the aspects and dimensions covered by
 * a filter into this variable's lists, descending into boolean filters. Those lists are created
 * lazily by their getters, so they are never null when read through the properties.
 */
using XbrlConverter.Assertion.Formula.Filters;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Formula
{
    public class FactVariable: Variable
    {
        #region Members 
        private bool inTest;
        private List<Filter> filters;
        private bool isAspectIncludeAllDimensions;
        /// <summary>
        /// These three lists start null and are only created by their getters or replaced by union
        /// results in SetFilterCover.
        /// </summary>
        List<string> aspectsCoveredInFilter;
        List<string> aspectIncludeDimension;
        List<string> aspectExcludeDimension;
        List<Arc> variableFilterArcs;

        // The extended link of the fact variable
        ExtendedLink extlink;
        #endregion

        #region Properties

        public bool Nils { get; set; }
        public bool Matches { get; set; }

        public bool InTest { get => inTest; set => inTest = value; }
        public List<Filter> Filters { get => filters; set => filters = value; }

        public bool IsAspectIncludeAllDimensions { get => isAspectIncludeAllDimensions; set => isAspectIncludeAllDimensions = value; }

        // The method sets filter covers of the filter
        // For Aspect cover filter, it sets | Aspect covered | -> union of existing aspects, and processes the aspect cover filter
        // If the filter is a boolean filter, it sets the subfilter covers of the boolean filter, recursively.
        // For dimension cover filters (if it covers dimensions), it sets aspectIncludeDimension, aspectExcludeDimension.
        public void SetFilterCover(Filter filter)
        {
            // A filter without cover is ignored entirely, including any subfilters of a boolean
            // filter.
            if(filter.Cover)
            {
                if (filter is IAspectCoverFilter)
                {
                    IAspectCoverFilter aspectCoverFilter = (IAspectCoverFilter)filter;
                    if (aspectCoverFilter.AspectCovered != null)
                    {
                        // Union drops duplicates and keeps first-seen order; covering [concept]
                        // then [concept, period] gives [concept, period].
                        this.aspectsCoveredInFilter = this.AspectsCoveredInFilter.Union(aspectCoverFilter.AspectCovered).ToList();
                    }
                }
                // These tests are independent, so a filter implementing several of these types is
                // handled under each.
                if (filter is IDimensionsCoverFilter)
                {
                    IDimensionsCoverFilter dimensionsCoverFilter = (IDimensionsCoverFilter)filter;
                    if (dimensionsCoverFilter.AspectCovered != null)
                    {
                        // Include and exclude dimensions are only merged when the covered aspects
                        // name dimensions.
                        if (dimensionsCoverFilter.AspectCovered.Contains("dimensions"))
                        {
                            if (dimensionsCoverFilter.AspectIncludeDimension != null)
                            {
                                // When all dimensions are already included, named includes are
                                // skipped, but excludes are still merged below.
                                if (!this.IsAspectIncludeAllDimensions)
                                {
                                    this.aspectIncludeDimension = this.AspectIncludeDimension.Union(dimensionsCoverFilter.AspectIncludeDimension).ToList();
                                }
                            }
                            if (dimensionsCoverFilter.AspectExcludeDimension != null)
                            {
                                this.aspectExcludeDimension = this.AspectExcludeDimension.Union(dimensionsCoverFilter.AspectExcludeDimension).ToList();
                            }
                        }
                    }
                }
                if (filter is BooleanFilter)
                {
                    BooleanFilter bf = (BooleanFilter)filter;
                    // Recursion applies the same rules to each subfilter, so nested boolean
                    // filters are flattened into this variable's lists.
                    foreach (Filter f in bf.SubFilters)
                    {
                        this.SetFilterCover(f);
                    }
                }
            }

        }

        public List<string> AspectsCoveredInFilter
        {
            get
            {
                // Lazily created so callers and the unions in SetFilterCover never see null.
                if (this.aspectsCoveredInFilter == null)
                {
                    this.aspectsCoveredInFilter = new List<string>();
                }
                return aspectsCoveredInFilter;


            }
        }

        public List<string> AspectIncludeDimension
        {
            get
            {
                if (this.aspectIncludeDimension == null)
                {
                    this.aspectIncludeDimension = new List<string>();
                }
                return aspectIncludeDimension;
            }
        }
        public List<string> AspectExcludeDimension
        {
            get
            {
                if (this.aspectExcludeDimension == null)
                {
                    this.aspectExcludeDimension = new List<string>();
                }
                return aspectExcludeDimension;
            }
        }

        public List<Arc> VariableFilterArcs { get => variableFilterArcs; set => variableFilterArcs = value; }
        public ExtendedLink ExtLink { get => extlink; }

        #endregion

        /// <summary>
        /// Lists start empty and InTest false; attributes absent from the element leave Nils and
        /// Matches false.
        /// </summary>
        public FactVariable(Resource resource, string label = null) : base(resource, label)
        {
            this.VariableFilterArcs = new List<Arc>();
            filters = new List<Filter>();

            inTest = false;
            // Attributes are matched by local name alone, so any namespace prefix is accepted.
            foreach (var item in resource.ResourceXElement.Attributes())
            {
                if (item.Name.LocalName.Equals("nils"))
                {
                    // Accepts "1", "0", or "true" or "false" in any case. Other text throws
                    // a FormatException, and construction fails.
                    Nils = item.Value.Trim() == "1" || (item.Value.Trim() != "0" && Boolean.Parse(item.Value));
                }
                if (item.Name.LocalName.Equals("matches"))
                {
                    // Parsed by the same rule as nils.
                    Matches = item.Value.Trim() == "1" || (item.Value.Trim() != "0" && Boolean.Parse(item.Value));
                }
                if (item.Name.LocalName.Equals("fallbackValue"))
                {
                    FallbackString = item.Value;
                    FallbackString = FallbackString.TrimEnd().TrimStart();
                    // Trimming and collapsing whitespace turn "  1 +\n 2 " into "1 + 2" before
                    // evaluation.
                    FallbackString = Regex.Replace(FallbackString, @"\s+", " ");
                    // The evaluated text must parse as an invariant-culture decimal, with signs, a
                    // decimal point and thousands separators allowed; otherwise FallbackValue is
                    // null while FallbackString keeps the expression.
                    if (decimal.TryParse(this.EvaluateExpression(FallbackString), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
                    {
                        FallbackValue = result;
                    }
                    else
                    {
                        FallbackValue = null;
                    }

                }
            }
            // Kept so the variable can reach its extended link through ExtLink.
            extlink = resource.ExtendedLinkParent;
        }
    }
}
