/*
 * Matches facts by concept against the facts of another variable. EvaluateFilter first collects
 * that variable's facts: its bound items or, when it has none, all of its sequences joined
 * together. It keeps candidates whose concept id is among those facts' ids. SetModelFact and
 * CheckMatch apply the same test against a single model fact's concept.
 */
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Formula.Filters
{
    public class MatchConceptFilter : MatchFilter, IAspectCoverFilter
    {
        /// <summary>
        /// Stays null until SetModelFact runs, and while it is null CheckMatch fails every fact,
        /// complemented or not.
        /// </summary>
        private string _conceptId;
        private List<string> aspectCovered;

        public MatchConceptFilter(Resource resource, DTS dts)
            : base(resource, dts)
        { }

        public override List<string> AspectCovered
        {
            get
            {
                if (Cover)
                    aspectCovered = new List<string>() { "concept" };
                return aspectCovered;
            }
        }

        public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
        {
            this.dts = dts;
            this.namespaces = dts.DtsFormula.Namespaces;

            List<FactItem> outputItems = new List<FactItem>();
            List<FactItem> variableValue = new List<FactItem>();
            List<string> conceptsId;
            if (variableSet.variableItems.ContainsKey(this.Variable))
                variableValue = variableSet.variableItems[this.Variable];
            else
                foreach (var sequence in variableSet.variableSequences[this.Variable])
                    variableValue.AddRange(sequence);
            // Taking distinct ids makes the later Contains test independent of how many variable
            // facts share one concept.
            conceptsId = variableValue.Select(f => f.Concept.Id).Distinct().ToList();
            // With no variable facts the result is empty even under Complement, because no
            // candidate is examined.
            if (variableValue.Count > 0)
                foreach (FactItem finding in itemsToFilter)
                {
                    bool contains = (conceptsId.Contains(finding.Concept.Id));

                    if (Complement ? !contains : contains)
                    {
                        outputItems.Add(finding);
                    }
                }
            return outputItems;
        }

        public override void SetModelFact(FactItem modelFact)
        {
            // Stores the id for CheckMatch. MatchFilter.CheckMatch only calls this with a
            // non-null, non-fallback fact.
            _conceptId = modelFact.Concept.Id;
        }

        public override bool CheckMatch(FactItem currentFact)
        {
            // Complement is applied here, as ValueAssertion calls this directly;
            // MatchFilter.CheckMatch returns the result unchanged.
            return _conceptId != null && currentFact.Concept.Id.Equals(_conceptId) != Complement;
        }
    }
}
