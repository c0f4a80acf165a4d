/*
 * Matches a fact to the model fact by unit, with pairs supplied by CheckMatchFactToModel; only
 * numeric facts have units to compare.
 */
#region Using directives

using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_match_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

public class MatchUnit : MatchModel
{
    public MatchUnit(ITaxonomyXBRL taxonomy,
        matchmodel filterResource, XbrlTaxonomyNet.Resource resource, XbrlTaxonomyNet.Arc arc, XbrlTaxonomyNet.Link link,
        IParentChild parent)
            : base(taxonomy, filterResource, resource, arc, link, AspectCoverAspectEnum.unit, parent)
    {
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues,
            (fact, model) =>
            {
                // When both facts are numeric, their Unit values must be equal.
                if (model.IsNumeric && fact.IsNumeric)
                {
                    return Equals(model.Unit, fact.Unit);
                }
                else if (!model.IsNumeric && !fact.IsNumeric)
                {
                    // Two non-numeric facts always match, since neither has a unit.
                    return true;
                }
                // A numeric fact never matches a non-numeric one.
                return false;
            }
        );
    }

}
