/*
 * Matches a fact to the model fact by concept: the pair matches when the two QNames are equal, and
 * CheckMatchFactToModel supplies the pairs.
 */
#region Using directives

using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

public class MatchConcept : MatchModel
{
    public MatchConcept(ITaxonomyXBRL taxonomy,
        matchmodel filterResource, XbrlTaxonomyNet.Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        IParentChild parent)
            : base(taxonomy, filterResource, resource, arc, link, AspectCoverAspectEnum.concept, parent)
    {
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues,
            (fact, model) =>
            {
                // The static object.Equals treats two nulls as equal and a single null as unequal.
                return Equals(fact.Qname, model.Qname);
            });
    }
}
