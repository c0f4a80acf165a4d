/*
 * Matches a fact to the model fact on one explicit dimension, comparing the member each context
 * gives for this filter's Dimension; CheckMatchFactToModel supplies the pairs.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

public class MatchDimension : DimensionMatchModel
{
    public MatchDimension(ITaxonomyXBRL taxonomy,
        dimensionmatchmodel filterResource, Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        IParentChild parent)
        : base(taxonomy, filterResource, resource, arc, link, parent)
    {
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter,
        IList<IFactItem> dependentVariableValues)
    {
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues,
            (fact, model) =>
            {
                // Takes the first member for the dimension; it is null if the context, its member
                // list or such a member is absent.
                var factValue =
                    fact.Context?.DimensionMembers?.Where(
                        p => Dimension.Equals(p.Dimension)).FirstOrDefault()
                    ;
                var modelValue =
                    model.Context?.DimensionMembers?.Where(
                        p => Dimension.Equals(p.Dimension))
                        .FirstOrDefault();
                // If both sides lack the dimension they compare equal, so a fact and model that
                // both omit it match.
                return Equals(factValue, modelValue);
            }
            );
    }
}
