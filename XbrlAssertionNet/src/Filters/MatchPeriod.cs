/*
 * Matches a fact to the model fact when their context periods are equal, with pairs supplied by
 * CheckMatchFactToModel.
 */
#region Using directives

using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

public class MatchPeriod : MatchModel
{
    public MatchPeriod(ITaxonomyXBRL taxonomy,
        matchmodel filterResource, XbrlTaxonomyNet.Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        IParentChild parent)
        : base(taxonomy, filterResource, resource, arc, link, AspectCoverAspectEnum.period, parent)
    {
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues,
            (fact, model) =>
            {
                var modelValue = model.Context?.Period;
                var factValue = fact.Context?.Period;
                // A missing context gives a null period, so two facts with no context match and
                // one with no context matches nothing.
                return Equals(factValue, modelValue);
            }
        );
    }
}
