/*
 * Match filter for the entity identifier aspect. It passes a fact only when that fact's context
 * entity identifier equals the identifier of the model fact it is compared with.
 */
using System.Collections.Generic;
using XbrlAssertionNet.Expression;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Instance;
using XPath2ExpressionNet;

namespace XbrlAssertionNet.Filters;

public class MatchEntityIdentifier : MatchModel {
    public MatchEntityIdentifier(ITaxonomyXBRL? taxonomy, matchmodel? filterResource, Resource? resource, Arc? arc, Link? link,
        IParentChild? parent)
        : base(taxonomy, filterResource, resource, arc, link, AspectCoverAspectEnum.entityidentifier, parent) {
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter,
        IList<IFactItem> dependentVariableValues) {
        // A null context or null entity on both sides yields null on both sides, and Equals treats
        // two nulls as a match.
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues, (fact, model) =>
            Equals(fact.Context?.Entity?.Identifier, model.Context?.Entity?.Identifier));
    }
}
