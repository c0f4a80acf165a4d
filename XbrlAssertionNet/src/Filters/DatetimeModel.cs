/*
 * Base for period filters that compare a fact's period with a date and an optional time, each
 * given as an XPath expression. The constructor keeps the expression texts, and CreateFilter picks
 * the concrete end, start or instant filter by the resource's runtime type. DependOnVariables
 * lists the variables that either expression uses. The two GetDateTime overloads evaluate the
 * expressions and join the results into a DateTime. One evaluates once against the instance
 * document and caches the result; the other evaluates for each fact with that fact's variable
 * bindings and caches nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_period_filter;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters
{
    public class DatetimeModel: PeriodCoverFilter, IPeriodFilters
    {
        /// <summary>
        /// Default time text. A time expression equal to it is never evaluated, and when the time
        /// equals it the date value is parsed as it is.
        /// </summary>
        public const string EMPTY_TIME = "00:00:00";
        
        private readonly string date;
        private readonly string time;
        private ISet<XmlQualifiedName> dependOnVariables;

        /// <summary>
        /// Cache for the overload that does not depend on facts; it stays null until that overload
        /// is first called.
        /// </summary>
        private DateTime? dateTime;


        public DatetimeModel(ITaxonomyXBRL taxonomy, datetimemodel filterResource, Resource resource, Arc arc,
            XbrlTaxonomyNet.Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
            // A missing date becomes an empty expression and a missing time becomes midnight, so
            // later code never sees null in these fields.
            date = filterResource.date ?? "";
            time = filterResource.time ?? EMPTY_TIME;
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, datetimemodel filterResource, Resource resource, Arc arc,
            XbrlTaxonomyNet.Link link, IParentChild parent)
        {
            // Dispatch is on the resource's runtime type; any other datetime model throws
            // ArgumentException.
            if (filterResource is periodEnd)
            {
                return PeriodEndFilter.CreateFilter(taxonomy, (periodEnd)filterResource, resource, arc, link, parent);
            } else if(filterResource is periodStart)
            {
                return PeriodStartFilter.CreateFilter(taxonomy, (periodStart)filterResource, resource, arc, link, parent);
            } else if(filterResource is periodInstant)
            {
                return PeriodInstantFilter.CreateFilter(taxonomy, (periodInstant)filterResource, resource, arc, link, parent);
            } else
            {
                throw new ArgumentException();
            }
        }

        public string Date
        {
            get
            {
                return date;
            }
        }

        public string Time
        {
            get
            {
                return time;
            }
        }

        public override ISet<XmlQualifiedName> DependOnVariables
        {
            get
            {
                // Computed once from the date and time texts joined by a space, so a variable used
                // in either expression is included.
                if (dependOnVariables == null)
                {
                    dependOnVariables = Taxonomy.NamespaceManager.GetVaribles(Date + " " + Time);
                }
                return dependOnVariables;
            }
        }

        /// <summary>
        /// Get datetime by datetime model
        /// </summary>
        /// <param name="xpath2ExpressionEvaluator"></param>
        /// <returns></returns>
        protected DateTime GetDateTime(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator)
        {
            // Once set, the cache is returned on every later call even if variable values change;
            // the other overload is for periods that depend on a fact.
            if (!dateTime.HasValue)
            {
                var dependOnVariablesValues = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                    Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, DependOnVariables, new List<IExpressionVariable>(), false);
                var dateValue = xpath2ExpressionEvaluator.EvaluateExpression(Date, dependOnVariablesValues,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetString();

                string timeValue = EMPTY_TIME;
                // The time expression gets the same variable values as the date expression.
                if (!string.IsNullOrEmpty(Time) && !EMPTY_TIME.Equals(Time))
                {
                    timeValue = xpath2ExpressionEvaluator.EvaluateExpression(Time, dependOnVariablesValues,
                        xpath2ExpressionEvaluator.InstanceDocument.XdmNode).GetString();
                }

                // When a time is given and the evaluated date is a plain date or ends with
                // midnight, its date part is joined with "T" and the time. DateTime.Parse throws
                // FormatException on text it cannot read.
                if (time != EMPTY_TIME && (dateValue.EndsWith("T00:00:00") || !dateValue.Contains("T")))
                {
                    dateTime = DateTime.Parse(dateValue.Split('T')[0] + "T" + timeValue);
                }
                else
                {
                    dateTime = DateTime.Parse(dateValue);
                }
            }

            return dateTime.Value;
        }

        /// <summary>
        /// Получение значения datetime зависаимости от значений зависимых переменных
        /// </summary>
        /// <param name="xpath2ExpressionEvaluator"></param>
        /// <param name="factItem"></param>
        /// <param name="dependentVariableValues"></param>
        /// <returns></returns>
        protected DateTime GetDateTime(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, Fact factItem,
            IList<IFactItem> dependentVariableValues)
        {
            DateTime retVal;
            IList<IExpressionVariable> dependOnVariablesValues = GetExpressionVarsFromCombination(dependentVariableValues);
            // The variables bound by the current fact combination are passed to
            // GetVariableVals4Expression with the dependency set. The list it returns is used to
            // evaluate both expressions.
            dependOnVariablesValues = this.VariableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator,
                Taxonomy, xpath2ExpressionEvaluator.InstanceDocument, DependOnVariables, dependOnVariablesValues, false);

            // Here the fact's own node, not the document root, is the context for evaluation.
            var dateValue = xpath2ExpressionEvaluator.EvaluateExpression(Date, dependOnVariablesValues,
                factItem.XdmNode).GetString();

            string timeValue = EMPTY_TIME;
            if (!string.IsNullOrEmpty(Time) && !EMPTY_TIME.Equals(Time))
            {
                timeValue = xpath2ExpressionEvaluator.EvaluateExpression(Time, dependOnVariablesValues,
                    factItem.XdmNode).GetString();
            }

            // An explicitly empty time still takes this branch: no time expression was evaluated,
            // so the date part is joined with "T00:00:00".
            if (time != EMPTY_TIME && (dateValue.EndsWith("T00:00:00") || !dateValue.Contains("T")))
            {
                retVal = DateTime.Parse(dateValue.Split('T')[0] + "T" + timeValue);
            }
            else
            {
                retVal = DateTime.Parse(dateValue);
            }
            return retVal;
        }
    }
}
