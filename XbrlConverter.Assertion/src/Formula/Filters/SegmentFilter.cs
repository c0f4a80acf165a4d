using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    /// The Segment Filter
    /// </summary>
    public class SegmentFilter : Filter, IAspectCoverFilter
    {
        private string _test;
        public string Test
        {
            get
            {
                return _test;
            }
            set
            {
                _test = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentFilter"/> class.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="dts"></param>
        public SegmentFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            // The test expression is trimmed and every run of whitespace collapsed to one space,
            // so a missing attribute yields an empty string, never null.
            string tempTest = (string)resource.ResourceXElement.Attribute("test") ?? string.Empty;
            tempTest = tempTest.TrimEnd().TrimStart();
            tempTest = Regex.Replace(tempTest, @"\s+", " ");
            this._test = tempTest;
        }

        /// <summary>
        /// Gets the aspect cover.
        /// </summary>
        /// <value>
        /// The aspect cover.
        /// </value>
        private List<string> aspectCovered;
        /// <summary>
        /// Only when Cover is set is the list built, and it holds just "complete-segment";
        /// otherwise the getter returns the field as it stands, null unless an earlier call with
        /// Cover set filled it.
        /// </summary>
        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                {
                    aspectCovered = new List<string>() { "complete-segment" };
                }
                return aspectCovered;
            }
        }

        /// <summary>
        /// Evaluates the filter.
        /// </summary>
        /// <param name="variableSet">The variable set.</param>
        /// <param name="itemsToFilter">The items to filter.</param>
        /// <param name="dts">The dts.</param>
        /// <returns></returns>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            List<FactItem> result = new List<FactItem>();
            foreach (FactItem item in itemsToFilter)
            {
                // Facts whose context has no segment never match the test, so they are kept only
                // in complement mode.
                if (item.ContextRef.SegmentElement is null)
                {
                    if (Complement)
                    {
                        result.Add(item);
                    }
                }
                else
                {
                    string dimension = this.EvaluateExpression<string>(this.Test, variableSet, item.ContextRef.SegmentElement, null);
                    // An empty-sequence result excludes the fact either way; otherwise any result
                    // other than "false" counts as a match, and complement keeps only results
                    // equal to "false".
                    if (!string.Equals(dimension, SAXON_XDM_EMPTY_SEQUENCE_STRING))
                    {
                        if (!Complement && !dimension.Equals("false"))
                        {
                            result.Add(item);
                        }
                        else if (Complement && dimension.Equals("false"))
                        {
                            result.Add(item);
                        }
                    }
                }
            }
            return result;
        }

    }
}
