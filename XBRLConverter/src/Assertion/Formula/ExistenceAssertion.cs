/*
 * Evaluates an existence assertion by counting fact combinations and testing that count. Each
 * evaluation resets the inherited per-run state, declares parameters and rejects tests that refer
 * to fact or general variables. It then evaluates the fact variables and forms the cartesian
 * product of their fact lists. The count, or under implicit filtering only the number of matching
 * combinations, becomes the context item of the compiled test. The boolean result is reported
 * through BuildMessage4Expression, and the run reads the static DTS on VariableSet, which it sets
 * from the instance.
 */
namespace XBRLConverter.Assertion.Formula
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Text.RegularExpressions;
    using Linkbase;
    using Instance;
    using XBRLConverter.Assertion.Utilities;
    using Saxon.Api;
    using System;
    using log4net;
    using Taxonomy;

    public class ExistenceAssertion : VariableSetAssertion
    {
        /// <summary>
        /// Shared by every existence assertion: holds one parsed res element per integer, created
        /// on first request and reused afterwards.
        /// </summary>
        private static Dictionary<int, XElement> expressionContexts;
        static ExistenceAssertion()
        {
            expressionContexts = new Dictionary<int, XElement>();
        }

        public ExistenceAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS _dts)
            : base(resourceAssertion, namespaces, _dts)
        {
            // Without a test attribute, the default test holds when the count is positive. For
            // example, 3 combinations give context item 3 and 3 gt 0 is true, while 0 combinations
            // give false.
            if (this.test == null)
            {
                this.test = ". gt 0";
            }
        }

        private XElement GetExpressionContext(int c)
        {
            if (!expressionContexts.TryGetValue(c, out XElement context))
            {
                context = XElement.Parse(string.Format("<res>{0}</res>", c));
                expressionContexts.Add(c, context);
            }

            return context;
        }

        public override void EvaluateAssertion(InstanceDocument instance, FormulaProcessor formulaProcessor)
        {
            int satisfies = 1;
            // VariableSet.dts is static, so this overwrites the DTS that every variable set reads.
            VariableSet.dts = instance.Dts;
            this.namespaces = VariableSet.dts.DtsFormula.Namespaces;
            // Clears all per-evaluation state left from an earlier call, so that results for one
            // instance do not carry into the next.
            this.PairsFactsSuitableDict = new Dictionary<string, Dictionary<string, bool>>();
            this.PairsFactsSuitableDict2 = new Dictionary<FactItem, Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>>();
            variableItems.Clear();
            this.variableAsSequenceEntries.Clear();
            this.variableAsItem.Clear();
            this.variableNamesAsItem.Clear();
            this.parameterDictionary.Clear();
            this.dependencyGraph = new Utilities.Graph();
            this.variableItemsEvaluationOrders.Clear();
            this.variableSequencesEvaluationOrders.Clear();
            this.variableFallBack?.Clear();

            this.DeclareParameters(this, compiler);

            foreach (VariableSet v in this.VariableSetArcs)
            {
                // Example of the reference check for a variable named a: the test "$a gt 1" or "$
                // a gt 1" matches, while "$ab gt 1" does not. The character after the name may not
                // be a word character, dot, hyphen or colon.
                if ((v.Variable is FactVariable) || (v.Variable is GeneralVariable))
                {
                    // The check looks for a reference to the variable, such as $name, in the test
                    // text.
                    if (Regex.IsMatch(this.test, @"\$\s*" + Regex.Escape(v.Name) + @"(?![\w.\-:])"))
                    {
                        VariableSet.log.Error("Error: The Existence Assertion: " + Label + " . the existence-assertion expression has a variable dependency on a general variable or a fact variable.");
                        // Marks the whole formula set as not validated and stops without
                        // evaluating the test or logging a result message.
                        VariableSet.dts.ValidatedFormula = false;
                        return;
                    }
                }
            }

            XPathSelector selector = FormulaResource.GetSelector(this.test, compiler);
            this.BindParameters(selector, this);

            if (this.variableFallBack == null)
            {
                this.variableFallBack = new Dictionary<string, XdmValue>();
            }

            try
            {
                // Fills variableItems and variableSequences. Any exception counts the assertion as
                // not satisfied, is logged with its message, and ends the evaluation.
                this.EvaluateFactVariables(variableItems, variableSequences);
            }
            catch (Exception e)
            {
                log4net.GlobalContext.Properties["assertionId"] = this.Id + " (evaluation " + satisfies + ")";
                log4net.GlobalContext.Properties["satisfied"] = "Exception";
                FormulaProcessor.log.Error("Assertion:" + this.Id + " message:" + e.Message);
                formulaProcessor.assertionsNotSatisfied++;
                satisfies++;
                return;
            }

            Dictionary<string, FactItem> factsInCombination = new Dictionary<string, FactItem>();
            
            bool oneMessageDone = false;
            // When variableItems has a different number of entries than there are fact variables,
            // the result is reported as false without evaluating the test.
            if (variableItems.Count != this.FactVariables.Count)
            {
                if (!oneMessageDone)
                {
                    BuildMessage4Expression(false, formulaProcessor, []);
                    oneMessageDone = true;
                }
                satisfies++;
                return;
            }

            // variableAsItem and variableNamesAsItem stay aligned by index, so the i-th fact list
            // belongs to the i-th variable name used in implicit matching.
            for (int i = 0; i < variableItems.Count; i++)
            {
                this.variableAsItem.Add(variableItems.ElementAt(i).Value);
                variableNamesAsItem.Add(variableItems.ElementAt(i).Key);
            }

            // Example: fact lists of sizes 2 and 3 give 6 combinations, each a list of one fact
            // per variable.
            List<List<FactItem>> combinations = VariableSet.ConvertToList(this.variableAsItem.CartesianProduct<FactItem>().ToList());

            variableAsSequenceEntries.Clear();

            // The test runs once: with implicit filtering and more than one variable, on the
            // number of combinations that match; without it, on the total number of combinations.
            int matched = combinations.Count;
            // Example: 6 combinations of which 2 match implicitly give context item 2, while a
            // single variable with 4 facts gives 4 without any matching.
            if (this.ImplicitFiltering && variableItems.Count > 1)
            {
                matched = 0;
                foreach (var p in combinations)
                {
                    if (ImplicitlyMatchItems(p.ToArray(), variableNamesAsItem, variableSequences, null, this))
                    {
                        matched++;
                    }
                }
            }

            selector.ContextItem = new XdmAtomicValue(matched);
            log4net.GlobalContext.Properties["assertionId"] = this.Id + " (evaluation " + satisfies + ")";
            // The selector result is turned into text and read with bool.Parse, so the test must
            // yield a single boolean. Any other result throws.
            bool result = bool.Parse(selector.Evaluate().ToString());
            if (!oneMessageDone)
            {
                BuildMessage4Expression(result, formulaProcessor, []);
                oneMessageDone = true;
            }

            satisfies++;

            bool resultForCombinationItemsZero = false;
            // With no combinations, the test runs on 0. Its result is logged only if nothing was
            // logged before. The evaluation above always logs once, so this log is reached only in
            // that case.
            if (combinations.Count == 0)
            {
                factsInCombination = new Dictionary<string, FactItem>();
                selector.ContextItem = new XdmAtomicValue(0);
                log4net.GlobalContext.Properties["assertionId"] = this.Id + " (evaluation " + satisfies + ")";
                resultForCombinationItemsZero = bool.Parse(selector.Evaluate().ToString());
                if (!oneMessageDone)
                {
                    BuildMessage4Expression(resultForCombinationItemsZero, formulaProcessor, []);
                    oneMessageDone = true;
                }
            }
        }
    }
}
