/*
 * Matches a fact to the model fact when the segments of their context entities compare equal, with
 * pairs supplied by CheckMatchFactToModel.
 */
#region Using directives

using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

public class MatchSegment : MatchModel
{
    public MatchSegment(ITaxonomyXBRL taxonomy,
        matchmodel filterResource, XbrlTaxonomyNet.Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        IParentChild parent)
        : base(taxonomy, filterResource, resource, arc, link, AspectCoverAspectEnum.completesegment, parent)
    {
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues,
            (fact, model) =>
            {
                var modelValue = model.Context?.Entity?.Segment;
                var factValue = fact.Context?.Entity?.Segment;
                // A null at any step of the chain gives a null segment, so two facts with no
                // segment match each other.
                return Equals(factValue, modelValue);
            }
        );
    }
}
