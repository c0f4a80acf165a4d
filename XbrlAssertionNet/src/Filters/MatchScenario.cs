/*
 * Matches a fact to the model fact when their context scenarios compare equal, with pairs supplied
 * by CheckMatchFactToModel.
 */
#region Using directives

using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

public class MatchScenario : MatchModel
{
    public MatchScenario(ITaxonomyXBRL taxonomy,
        matchmodel filterResource, XbrlTaxonomyNet.Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        IParentChild parent)
        : base(taxonomy, filterResource, resource, arc, link, AspectCoverAspectEnum.completescenario, parent)
    {
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues,
            (fact, model) =>
            {
                var modelValue = model.Context?.Scenario;
                var factValue = fact.Context?.Scenario;
                // A null context or scenario on both sides counts as a match, but null on only one
                // side does not.
                return Equals(factValue, modelValue);
            }
        );
    }
}
