/*
 * Keeps facts whose context period is a duration starting on the date computed by the filter's
 * expression, relying on DatetimeModel for that date. It mirrors the end-date filter but compares
 * StartDate. EvaluateFilter screens the whole list when no fact variables are involved; otherwise
 * it returns the list unchanged and leaves CheckMatch to test one fact at a time.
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
    public class PeriodStartFilter : DatetimeModel
    {
        public PeriodStartFilter(ITaxonomyXBRL taxonomy, periodStart filterResource, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, filterResource, resource, arc, link, parent)
        {
        }

        public static Filter CreateFilter(ITaxonomyXBRL taxonomy, periodStart filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        {
            return new PeriodStartFilter(taxonomy, filterResource, resource, arc, link, parent);
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            if (IsDependOnFactVariables) {
               // The list is returned as is; the per-fact check happens in CheckMatch once
               // dependent variable values are bound.
               return itemList;
            }

            DateTime dateTime = GetDateTime(xpath2ExpressionEvaluator);
            
            if (!IsComplement)
            {
                return itemList.Where(p =>
                {
                    if (p is Fact fact)
                    {
                        if (fact.Context is not null)
                        {
                            if (fact.Context.Period is PeriodDuration periodDuration)
                            {
                                return dateTime.Equals(periodDuration.StartDate);
                            }
                        }
                        // Facts with no context or with an instant period have no start date, so
                        // they are dropped here but kept by the complemented branch below.
                        return false;
                    }
                    return false;
                }).ToList();
            }
            else
            {
                return itemList.Where(p =>
                {
                    if (p is Fact fact)
                    {
                        if (fact.Context is not null)
                        {
                            if (fact.Context.Period is PeriodDuration periodDuration)
                            {
                                return !dateTime.Equals(periodDuration.StartDate);
                            }
                        }
                        return true;
                    }
                    return false;
                }).ToList();
            }
        }

        /// <summary>
        /// IsComplement is applied here, as in EvaluateFilter.
        /// </summary>
        public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
        {
            if (!IsDependOnFactVariables)
            {
                return true;
            }

            if (itemToFilter is Fact fact && fact.Context is not null)
            {
                if (fact.Context.Period is PeriodDuration periodDuration)
                {
                    // An equal start date with IsComplement false, or an unequal one with it true,
                    // gives true; the other two combinations give false.
                    return GetDateTime(xpath2ExpressionEvaluator, fact, dependentVariableValues).Equals(periodDuration.StartDate) != IsComplement;
                }
            }
            // Same fallback as EvaluateFilter: a Fact without a context or a duration period
            // passes only when complemented, and a non-Fact item never passes.
            return IsComplement && itemToFilter is Fact;
        }
    }
}
