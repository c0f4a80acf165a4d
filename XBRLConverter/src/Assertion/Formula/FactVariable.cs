/*
 * Describes a fact variable read from a formula resource. It holds the nils, matches and fallback
 * settings read from the element's attributes, its filters and arcs, and the aspects that its
 * covering filters claim. SetFilterCover folds the covered aspects and the included or excluded
 * dimensions of a filter into lists. It also does this for the subfilters of a covering boolean
 * filter. These lists are created empty on first read and only grow by set union.
 */
namespace XBRLConverter.Assertion.Formula
{
    using System.Collections.Generic;
    using System.Linq;
    using Linkbase;
    using System.Text.RegularExpressions;
    using XBRLConverter.Assertion.Instance;
    using XBRLConverter.Assertion.Utilities;
    using Filters;

    public class FactVariable : Variable
    {
        private bool inTest;
        private List<Filter> filters;
        private List<string> aspectsCoveredInFilter;
        private List<string> aspectIncludeDimension;
        private List<string> aspectExcludeDimension;
        private List<Linkbase.Arc> variableFilterArcs;
        private ExtendedLink extlink;

        public bool Nils { get; set; }

        public bool Matches { get; set; }

        public bool InTest
        {
            get
            {
                return this.inTest;
            }

            set
            {
                this.inTest = value;
            }
        }

        public List<Filter> Filters
        {
            get
            {
                return this.filters;
            }

            set
            {
                this.filters = value;
            }
        }

        /// <summary>
        /// Only filters with Cover set contribute. A boolean filter without Cover is skipped
        /// together with all its subfilters. A covering boolean filter passes each subfilter back
        /// through this method, which checks that subfilter's own Cover again.
        /// </summary>
        public void SetFilterCover(Filter filter)
        {
            if (filter.Cover)
            {
                if (filter is Formula.Filters.IAspectCoverFilter coverFilter)
                {
                    if (coverFilter.AspectCovered != null)
                    {
                        // Union drops duplicates, so covering aspect X twice still leaves one X;
                        // the new list replaces the field.
                        this.aspectsCoveredInFilter = this.AspectsCoveredInFilter.Union(coverFilter.AspectCovered).ToList();
                    }
                }

                Formula.Filters.IDimensionsCoverFilter isdim;
                if ((isdim = filter as Formula.Filters.IDimensionsCoverFilter) != null)
                {
                    // Dimension names are merged only when the filter also lists dimensions among
                    // its covered aspects. Otherwise its include and exclude lists are ignored.
                    if (isdim.AspectCovered != null && isdim.AspectCovered.Contains("dimensions"))
                    {
                        if (isdim.AspectIncludeDimension != null)
                        {
                            this.aspectIncludeDimension = this.AspectIncludeDimension.Union(isdim.AspectIncludeDimension).ToList();
                        }

                        if (isdim.AspectExcludeDimension != null)
                        {
                            this.aspectExcludeDimension = this.AspectExcludeDimension.Union(isdim.AspectExcludeDimension).ToList();
                        }
                    }
                }

                if (filter is Formula.Filters.BooleanFilter isbool)
                {
                    foreach (Filter f in isbool.SubFilters)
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
                // Each of these three lists is created empty on first read, so callers and the
                // unions in SetFilterCover never see null.
                return this.aspectsCoveredInFilter ?? (this.aspectsCoveredInFilter = new List<string>());
            }
        }

        public List<string> AspectIncludeDimension
        {
            get
            {
                return this.aspectIncludeDimension ?? (this.aspectIncludeDimension = new List<string>());
            }
        }

        public List<string> AspectExcludeDimension
        {
            get
            {
                return this.aspectExcludeDimension ?? (this.aspectExcludeDimension = new List<string>());
            }
        }

        public List<Linkbase.Arc> VariableFilterArcs
        {
            get
            {
                return this.variableFilterArcs;
            }

            set
            {
                this.variableFilterArcs = value;
            }
        }

        public Linkbase.ExtendedLink ExtLink
        {
            get
            {
                return this.extlink;
            }
        }

        public FactVariable(Resource resource, string label = null)
            : base(resource, label)
        {
            // Filters and arcs start empty, and the constructor reads nothing into them.
            this.VariableFilterArcs = new List<Linkbase.Arc>();
            this.filters = new List<Filter>();
            this.inTest = false;

            // Attributes are matched by local name in any namespace. An absent attribute leaves
            // its property false or unset.
            foreach (var attr in resource.ResourceXElement.Attributes())
            {
                if (attr.Name.LocalName.Equals("nils"))
                {
                    // The XML Schema forms "1" and "0" are read directly; other values go to
                    // bool.Parse, which takes only "true" or "false", ignoring case.
                    this.Nils = attr.Value.Trim() == "1" || (attr.Value.Trim() != "0" && bool.Parse(attr.Value));
                }

                if (attr.Name.LocalName.Equals("matches"))
                {
                    // Follows the same rule as nils: "1" is true, "0" is false, and "TRUE" is true
                    // through bool.Parse.
                    this.Matches = attr.Value.Trim() == "1" || (attr.Value.Trim() != "0" && bool.Parse(attr.Value));
                }

                if (attr.Name.LocalName.Equals("fallbackValue"))
                {
                    this.FallbackString = attr.Value;
                    // Example: "  a \n\t b " becomes "a b". Both ends are trimmed and each run of
                    // whitespace becomes one space.
                    this.FallbackString = this.FallbackString.TrimEnd().TrimStart();
                    this.FallbackString = Regex.Replace(this.FallbackString, @"\s+", " ");
                    // FallbackValue is set only when the evaluated text parses as an int;
                    // otherwise only the normalized FallbackString is kept.
                    if (int.TryParse(this.EvaluateExpression(this.FallbackString), out int value))
                    {
                        this.FallbackValue = value;
                    }
                }
            }

            // ExtLink is read-only and is fixed here to the extended link that holds the resource.
            this.extlink = resource.ExtendedLinkParent;
        }
    }
}
