/*
 * Keeps facts whose context period is an instant equal to the date the filter's expression yields,
 * using the date helpers of DatetimeModel. Filters that don't depend on fact variables compute the
 * date once and screen the list in EvaluateFilter. Dependent filters leave the list intact there
 * and let CheckMatch compute the date per fact from the dependent variable values. Non-Fact items
 * never pass on either path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_period_filter;

namespace XbrlAssertionNet.Filters
{
    public class PeriodInstantFilter : DatetimeModel
    {
        public PeriodInstantFilter(ITaxonomyXBRL taxonomy, periodInstant filterResource, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, filterResource, resource, arc, link, parent)
        {
        }
        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, periodInstant filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new PeriodInstantFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            if (IsDependOnFactVariables) {
                return itemList;
            }

            // The date is computed before filtering, so all facts are tested against one value; an
            // exception here ends the whole call.
            DateTime dateTime = GetDateTime(xpath2ExpressionEvaluator);
            
            if (!IsComplement)
            {
                return itemList.Where(p =>
                {
                    if (p is Fact fact)
                    {
                        if (fact.Context is not null)
                        {
                            if (fact.Context.Period is PeriodInstant periodInstant)
                            {
                                return dateTime.Equals(periodInstant.Instant);
                            }
                        }
                        return false;
                    }
                    return false;
                }).ToList() ;
            }
            else
            {
                return itemList.Where(p =>
                {
                    if (p is Fact fact)
                    {
                        if (fact.Context is not null)
                        {
                            if (fact.Context.Period is PeriodInstant periodInstant)
                            {
                                return !dateTime.Equals(periodInstant.Instant);
                            }
                        }
                        // When complemented, a fact with no context or with a duration period
                        // passes. For example, a complemented instant filter keeps every duration
                        // fact, whatever its dates.
                        return true;
                    }
                    return false;
                }).ToList();
            }
        }

        /// <summary>
        /// IsComplement is applied here as in EvaluateFilter.
        /// </summary>
        public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
        {
            if (!IsDependOnFactVariables)
            {
                return true;
            }

            if (itemToFilter is Fact fact && fact.Context is not null)
            {
                if (fact.Context.Period is PeriodInstant periodInstant)
                {
                    // True when the instant equals the computed date, flipped by IsComplement. The
                    // date is evaluated with this fact and the dependent values, so it can differ
                    // from one fact to the next.
                    return IsComplement != GetDateTime(xpath2ExpressionEvaluator, fact, dependentVariableValues).Equals(periodInstant.Instant);
                }
            }
            return IsComplement && itemToFilter is Fact;
        }
    }
}
