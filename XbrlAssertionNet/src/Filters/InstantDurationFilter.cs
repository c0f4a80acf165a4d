/*
 * Matches a fact with an instant period against the start or end of a model fact whose period is a
 * duration. The model comes from the variable passed to SetVariable, and CheckMatchFactToModel
 * supplies each fact and model pair. The constructor maps the XML boundary value to
 * InstantDurationBoundaryEnum and rejects any other value.
 */
#region Using directives

using System;
using System.Collections.Generic;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_period_filter;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;

#endregion

namespace XbrlAssertionNet.Filters;

public class InstantDurationFilter : VariableDependentFilter, IPeriodFilters
{
    /// <summary>
    /// Fixed at construction; it selects which end of the duration the instant must hit.
    /// </summary>
    private readonly InstantDurationBoundaryEnum boundary;

    public InstantDurationFilter(ITaxonomyXBRL taxonomy,
        instantDuration filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
        : base(taxonomy, resource, arc, link, AspectCoverAspectEnum.period, parent)
    {
        // Hands the filter's variable reference and the taxonomy's namespace manager to the base
        // class.
        this.SetVariable(filterResource.variable, taxonomy.NamespaceManager);

        if (filterResource.boundary == instantDurationBoundary.end)
        {
            this.boundary = InstantDurationBoundaryEnum.end;
        }
        else if (filterResource.boundary == instantDurationBoundary.start)
        {
            this.boundary = InstantDurationBoundaryEnum.start;
        }
        else
        {
            // Any boundary value other than start or end throws ArgumentException.
            throw new ArgumentException();
        }
    }

    public InstantDurationBoundaryEnum Boundary
    {
        get
        {
            return this.boundary;
        }
    }


    public static Filter CreateFilter(ITaxonomyXBRL taxonomy,
        instantDuration filterResource, Resource resource, Arc arc, Link link, IParentChild parent)
    {
        return new InstantDurationFilter(taxonomy, filterResource, resource, arc, link, parent);
    }

    public override bool CheckMatch(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, IFactItem itemToFilter, IList<IFactItem> dependentVariableValues)
    {
        return CheckMatchFactToModel(itemToFilter, dependentVariableValues,
            (fact, model) =>
            {
                var modelEvaluationPeriod = model.Context?.Period;
                var checkedFactPeriod = fact.Context?.Period;
                if (modelEvaluationPeriod is PeriodDuration modelPeriod)
                {
                    if (checkedFactPeriod is PeriodInstant checkedFactInstantPeriod)
                    {
                        if (Boundary == InstantDurationBoundaryEnum.start)
                        {
                            // An instant marks the end of its day, so a duration that starts on
                            // the first of a month matches an instant on the last day of the
                            // previous month.
                            return checkedFactInstantPeriod
                                    .Instant.Equals(modelPeriod.StartDate.AddDays(-1));
                        }
                        else if (Boundary == InstantDurationBoundaryEnum.end)
                        {
                            // For the end boundary, the instant must equal the duration's EndDate
                            // exactly.
                            return checkedFactInstantPeriod
                                    .Instant.Equals(modelPeriod.EndDate);
                        }
                    }
                }

                // If either period is not of the expected type (model a duration, fact an
                // instant), the fact does not match. CheckMatchFactToModel applies the complement.
                return false;
            });
    }

}
