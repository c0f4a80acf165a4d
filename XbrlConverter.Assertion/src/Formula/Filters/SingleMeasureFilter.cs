/*
 * Keeps numeric facts whose unit has exactly one measure with a given local name. That name comes
 * either from a fixed qname or, per fact, from a qnameExpression. In complement mode it keeps the
 * single-measure numeric facts whose measure differs. Unit coverage is inherited from
 * UnitCoverFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using System.Xml.Linq;
namespace XbrlConverter.Assertion.Formula.Filters
{
    /// <summary>
    ///  The Unit Filter
    /// </summary>
    public class SingleMeasureFilter : UnitCoverFilter
    {
        /// <summary>
        /// The measure
        /// </summary>
        private string _measure;
        private string _expression;
        public string Measure
        {
            get
            {
                return _measure;
            }
            set
            {
                _measure = value;
            }
        }

        public string Expression
        {
            get
            {
                return _expression;
            }
            set
            {
                _expression = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleMeasureFilter"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="dts">The DTS.</param>
        public SingleMeasureFilter(Resource resource, DTS dts) : base(resource, dts)
        {
            // Only the first qname under a measure element anywhere below the resource is read,
            // matched by local names. Its text is trimmed and inner whitespace runs are collapsed
            // to one space.
            XElement qnameElement = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("measure") && d.Name.LocalName.Equals("qname")).FirstOrDefault();
            if (qnameElement is not null)
            {
                string tempMeasure = qnameElement.Value;
                tempMeasure = tempMeasure.TrimEnd().TrimStart();
                tempMeasure = Regex.Replace(tempMeasure, @"\s+", " ");
                this._measure = tempMeasure;
            }
            // When a qnameExpression is also present it wins at evaluation time, because
            // EvaluateFilter overwrites _measure with its result.
            XElement qnameExpressionElement = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("measure") && d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();
            if (qnameExpressionElement is not null)
            {
                string tempMeasure = qnameExpressionElement.Value;
                tempMeasure = tempMeasure.TrimEnd().TrimStart();
                tempMeasure = Regex.Replace(tempMeasure, @"\s+", " ");
                this._expression = tempMeasure;
            }
        }

        /// <summary>
        /// Evaluates the filter.
        /// </summary>
        /// <param name="variableSet">The variable set.</param>
        /// <param name="itemsToFilter">The items to filter.</param>
        /// <param name="dts">The DTS.</param>
        /// <returns></returns>
        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            List<FactItem> result = new List<FactItem>();

            string localName = string.Empty;
            foreach (FactItem item in itemsToFilter)
            {
                // Non-numeric facts are dropped in both normal and complement mode.
                if (item.Concept.IsNumeric)
                {
                    if(this._expression is not null)
                    {
                        // The expression is evaluated with the fact element as context. Its result
                        // is stored in _measure, so it stays on the filter after the call and
                        // replaces any qname value.
                        this._measure = this.EvaluateExpression<string>(this._expression,variableSet,item.FactElement,null);
                    }
                    // Only the local part is compared, so the namespace is ignored. For example,
                    // "iso4217:USD" has its colon at index 7 and yields "USD", while a name
                    // without a colon gives IndexOf -1 and so the whole string. A measure must be
                    // available here, from either the qname or the expression.
                    localName = this._measure.Substring(this._measure.IndexOf(':') + 1);
                    // Units with zero or several measures never pass, in either mode.
                    if (item.UnitRef.Measures.Count == 1)
                    {
                        if (!this.Complement && string.Equals(item.UnitRef.Measures[0].LocalName, localName))
                        {
                            result.Add(item);
                        }
                        else if (Complement && !string.Equals(item.UnitRef.Measures[0].LocalName, localName))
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
