/*
 * Matches facts whose period element equals the period of another variable's facts. EvaluateFilter
 * tests each candidate against every bound fact of the variable. It keeps the candidate on the
 * first structural match or, under Complement, when none matches. SetModelFact and CheckMatch run
 * the same comparison against one model fact.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class MatchPeriodFilter : MatchFilter
    {
        private List<string> aspectCovered;

        public MatchPeriodFilter(Resource resource, DTS dts)
            : base(resource, dts)
        { }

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
            this.dts = dts;
            this.namespaces = dts.DtsFormula.Namespaces;
            List<FactItem> outputItems = new List<FactItem>();
            foreach (FactItem finding in itemsToFilter)
            {

                // Indexing throws when the variable has no bound items.
                List<FactItem> variableValue = variableSet.variableItems[this.Variable];
                bool matched = false;
                for (int i = 0; i < variableValue.Count; i++)
                {
                    // Period dates compare as text, so one moment written in two forms does not
                    // match, and an instant never equals a duration.
                    if (XNode.DeepEquals(finding.ContextRef.PeriodElement, variableValue[i].ContextRef.PeriodElement))
                    {
                        matched = true;
                        break;
                    }
                }
                if (matched != Complement)
                    outputItems.Add(finding);
            }
            return outputItems;
        }

        private FactItem _modelFact;

        public override void SetModelFact(FactItem modelFact)
        {
            // The fact is stored as given, even when it is null or a fallback; CheckMatch checks
            // for both.
            _modelFact = modelFact;
        }

        /// <summary>
        /// Complement is applied here only; MatchFilter.CheckMatch returns this result unchanged.
        /// </summary>
        public override bool CheckMatch(FactItem currentFact)
        {
            if (_modelFact != null && !_modelFact.IsFallback)
            {
                if (!Complement)
                    return XNode.DeepEquals(currentFact.ContextRef.PeriodElement, _modelFact.ContextRef.PeriodElement);
                return !XNode.DeepEquals(currentFact.ContextRef.PeriodElement, _modelFact.ContextRef.PeriodElement);
            }

            // Without a usable model fact, every candidate fails, complemented or not.
            return false;
        }
    }
}
