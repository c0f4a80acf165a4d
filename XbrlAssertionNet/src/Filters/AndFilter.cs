/*
 * Implements a boolean AND over child filters in two modes. When the filter does not depend on
 * fact variables, EvaluateFilter chains the sub-filters over a whole fact list. When it does,
 * CheckMatch tests one fact against every sub-filter using the dependent variable values. Each
 * method passes everything through when its mode is not the active one or when there are no
 * sub-filters, and IsComplement inverts the outcome.
 */
using System.Collections.Generic;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_boolean_filter;

namespace XbrlAssertionNet.Filters;

    public class AndFilter : BooleanFilter
    {
        public AndFilter(ITaxonomyXBRL taxonomy, andFilter filterResource, Resource resource, Arc arc, Link link,
            IParentChild parent) : base(taxonomy, resource, arc, link, parent)
        {
        }

        public override IList<IFactItem> EvaluateFilter(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
            IList<IFactItem> itemList)
        {
            if (IsDependOnFactVariables)
                return itemList;
            if (SubFilters.Count == 0) return itemList;

            // Each sub-filter narrows the list produced by the previous one, so an empty list
            // stays empty. Under complement the facts the conjunction drops are kept.
            var allItems = itemList;
            // Example: facts {a,b,c}; the first sub-filter keeps {a,b} and the second keeps {b},
            // so the result is {b}, or {a,c} under complement.
            foreach (var filter in SubFilters) itemList = filter.EvaluateFilter(xpath2ExpressionEvaluator, itemList);

            if (IsComplement) return allItems.Where(p => !itemList.Contains(p)).ToList();
            return itemList;
        }


        public override bool
            CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter,
                IList<IFactItem> dependentVariableValues)
        {
            if (!IsDependOnFactVariables)
                return true;
            if (SubFilters.Count == 0) return true;

            // Starts true so that a single failing sub-filter makes the conjunction false.
            var result = true;
            foreach (var filter in SubFilters)
            {
                filter.CheckMatch(xpath2ExpressionEvaluator, itemToFilter,
                    dependentVariableValues);
                result = result && filter.CheckMatch(xpath2ExpressionEvaluator, itemToFilter,
                    dependentVariableValues);
            }

            if (IsComplement)
                return !result;
            return result;
        }
    }
