/*
 * Matches instant facts against the start or end of duration facts bound to another variable.
 * EvaluateFilter compares each candidate with every fact of the named variable. SetModelFact and
 * CheckMatch run the same test against one model fact at a time, and both paths derive the
 * comparison date the same way. With boundary "start" the date is one day before the period start;
 * otherwise it is the period end. So a duration starting on the first of a month lines up with an
 * instant on the last day of the month before.
 */
using System;
using System.Collections.Generic;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class InstantDurationFilter : VariableDependentFilter, IPeriodFilter, IAspectCoverFilter
    {
        /// <summary>
        /// Comparison date taken from the last model fact. It is null when that fact has no context
        /// or is not a duration, and then CheckMatch lets a fact with a context pass only through
        /// Complement.
        /// </summary>
        private DateTime? modelDate;
        private List<string> aspectCovered;

        public string Boundary { get; }

        public InstantDurationFilter(Resource resource, DTS dts)
            : base(resource, dts)
        {
            this.Label = resource.Label;

            this.Variable = (string)resource.ResourceXElement.Attribute("variable") ?? string.Empty;

            // Any value other than "start", including an empty or missing attribute, selects the
            // period end.
            this.Boundary = (string)resource.ResourceXElement.Attribute("boundary") ?? string.Empty;
        }

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "period" };
                return aspectCovered;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            List<FactItem> outputItems = new List<FactItem>();
            // Only duration variable facts reassign analogDate. An instant variable fact leaves it
            // as the previous iteration set it, or as the current time before any duration was
            // seen.
            DateTime analogDate = DateTime.Now;

            // A variable with no bound facts gives an empty list, so the inner loop never runs and
            // nothing is output, or everything when the filter is a complement.
            List<FactItem> variableValues = (variableSet.variableItems.ContainsKey(this.Variable)) ? variableSet.variableItems[this.Variable] : (new List<FactItem>());

            foreach (FactItem findingFact in itemsToFilter)
            {
                bool matched = false;
                foreach (FactItem analogFact in variableValues)
                {
                    if (analogFact.ContextRef.IsDurationPeriod)
                    {
                        if (this.Boundary == "start")
                        {
                            analogDate = analogFact.ContextRef.PeriodStartDate.AddDays(-1);
                        }
                        else
                        {
                            analogDate = analogFact.ContextRef.PeriodEndDate;
                        }
                    }

                    // DateTime.Equals compares ticks exactly, so an instant carrying a time part
                    // differs from a boundary date at midnight.
                    if (findingFact.ContextRef.IsInstantPeriod && findingFact.ContextRef.InstantDate.Equals(analogDate))
                    {
                        matched = true;

                        // One matching variable fact is enough; complement keeps only facts that
                        // match none.
                        break;
                    }
                }
                if (matched != Complement)
                    outputItems.Add(findingFact);
            }

            return outputItems;
        }

        public override void SetModelFact(FactItem modelFact)
        {
            if (modelFact.ContextRef != null && modelFact.ContextRef.IsDurationPeriod)
            {
                if (Boundary == "start")
                    modelDate = modelFact.ContextRef.PeriodStartDate.AddDays(-1);
                else
                    modelDate = modelFact.ContextRef.PeriodEndDate;
            }
            else
                modelDate = null;
        }

        /// <summary>
        /// A fact without a context passes unless the filter is complemented. A fact that does
        /// not match fails, or passes when the filter is complemented.
        /// </summary>
        public override bool CheckMatch(FactItem currentFact)
        {
            if (currentFact.ContextRef == null)
                return !Complement;
            if (modelDate != null && currentFact.ContextRef.IsInstantPeriod)
                if (currentFact.ContextRef.InstantDate.Equals(modelDate))
                    return !Complement;
            return Complement;
        }
    }
}
