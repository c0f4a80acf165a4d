/*
 * Combines child filters with logical OR in the two evaluation modes the filter hierarchy uses.
 * When the filter does not depend on fact variables, EvaluateFilter does the work up front by
 * uniting the lists each sub-filter keeps. When it does depend on them, EvaluateFilter passes
 * everything through and CheckMatch decides fact by fact, tolerating sub-filters whose variable
 * values are missing. In both modes an empty SubFilters collection lets every fact through;
 * otherwise IsComplement inverts the outcome at the end.
 */
using System.Collections.Generic;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_boolean_filter;

namespace XbrlAssertionNet.Filters
{
    public class OrFilter : BooleanFilter
    {
        public OrFilter(ITaxonomyXBRL taxonomy, orFilter filterResource, Resource resource, Arc arc, Link link, IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IList<IFactItem> itemList)
        {
            if (IsDependOnFactVariables)
            {
                // Variable-dependent filtering can't be applied to the whole list at once, so
                // CheckMatch does it later, one fact at a time.
                return itemList;
            }

            if (SubFilters.Count == 0)
            {
                return itemList;
            }

            // A set, so a fact kept by several sub-filters appears once; the result order follows
            // the set, not the input list, unless the filter is complemented.
            HashSet<IFactItem> matchedItemSet = new HashSet<IFactItem>();

            foreach (Filter filter in SubFilters)
            {
                matchedItemSet.UnionWith(filter.EvaluateFilter(xpath2ExpressionEvaluator, itemList));
            }

            if (IsComplement)
            {
                // Walking itemList rather than the set keeps the input order, and keeps repeated
                // input items that no sub-filter matched.
                List<IFactItem> restItems = new List<IFactItem>();
                foreach (IFactItem item in itemList)
                {
                    if (!matchedItemSet.Contains(item))
                    {
                        restItems.Add(item);
                    }
                }
                return restItems;
            }

            return new List<IFactItem>(matchedItemSet);
        }

        /// <summary>
        ///  0 - 0 = 0
        ///	 0 - 1 = 1 
        ///	 1 - 0 = 1
        ///	 1 - 1 = 1
        /// </summary>
        public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
        {
            if (!IsDependOnFactVariables)
            {
                return true;
            }

            if (SubFilters.Count == 0)
            {
                return true;
            }

            bool matched = false;
            bool anyNotNull = false;

            foreach (Filter filter in SubFilters)
            {
                try
                {
                    // Once matched is true, || skips the remaining CheckMatch calls, so those
                    // sub-filters can neither change the result nor throw. anyNotNull still
                    // records that at least one sub-filter answered; for example, if A throws and
                    // B returns false, the result is false, or true when complemented.
                    matched = matched || filter.CheckMatch(xpath2ExpressionEvaluator, itemToFilter, dependentVariableValues);
                    anyNotNull = true;
                }
                catch (XbrlAssertionNet.Exceptions.FactVariableValueNotFound)
                {// if one of the filters raises error
                    /* skip and continue with other filters */
                }
            }

            if (!anyNotNull) /* if all filters raised error*/
            {
                throw new XbrlAssertionNet.Exceptions.FactVariableValueNotFound();
            }

            return IsComplement ? !matched : matched;
        }
    }
}
