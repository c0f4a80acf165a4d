/*
 * Evaluates an existence assertion against an instance document by running its test expression
 * with the number of facts found for each fact variable as the context item. Each evaluation first
 * resets the variable state inherited from the base class and redeclares parameters. It then
 * rejects tests that reference fact or general variables by name, gathers facts per variable, and
 * substitutes fallback values for empty ones. The outcome is reported through
 * BuildMessage4Expression.
 */
using Saxon.Api;
using XbrlConverter.Assertion.Core;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Formula
{
    public class ExistenceAssertion : VariableSetAssertion
    {
        #region static members

        /// <summary>
        /// Shared by every instance and never cleared, so each distinct count is parsed into an
        /// element once for the life of the process.
        /// </summary>
        static Dictionary<int, XElement> expressionContexts;

        #endregion
        #region Constructors
        static ExistenceAssertion()
        {
            expressionContexts = new Dictionary<int, XElement>();
        }
        #endregion
        #region Constructors
        public ExistenceAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS _dts) : base(resourceAssertion, namespaces, _dts)
        {
            // With no test, the assertion holds whenever a variable's fact count, the context
            // item, exceeds zero.
            if (this.test == null) //if test attribute is not present, default to a count greater than zero
            {
                test = ". gt 0";
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns a cached element wrapping the count; for c = 3 it is &lt;res&gt;3&lt;/res&gt;,
        /// built on the first call and reused afterwards.
        /// </summary>
        XElement GetExpressionContext(int c)
        {
            XElement result = null;
            if (!expressionContexts.TryGetValue(c, out result))
            {
                var o = XElement.Parse($"<res>{c}</res>");
                expressionContexts.Add(c, o);
                result = o;

            }

            return result;
        }

        public override void EvaluateAssertion(InstanceDocument instance, FormulaProcessor formulaProcessor)
        {
            // Every collection filled by a previous evaluation is emptied or replaced here, so one
            // object can be run against several instances in turn.
            VariableSet.dts = instance.Dts;
            this.namespaces = VariableSet.dts.DtsFormula.Namespaces;
            variableItems.Clear();
            variableAsSequenceEntries.Clear();
            variableAsItem.Clear();
            variableNamesAsItem.Clear();
            dependencyGraph = new Graph();
            variableItemsEvaluationOrders.Clear();
            variableSequencesEvaluationOrders.Clear();
            variableFallBack?.Clear();
            factXdmArrayToOriginalSequenceFacts?.Clear();
            DeclareParameters(this, this.compiler);
            ResetParameters();
            bool combinationIsASequence;
            // check if any of the variables is not a fact variable or general variable, otherwise log as error
            foreach (VariableSet v in VariableSetArcs)
            {
                // Any fact or general variable referenced as $name in the expression text marks
                // the whole formula set invalid and produces no result.
                if (v.Variable is FactVariable || v.Variable is GeneralVariable)
                {
                    // Matches $ plus optional spaces plus the exact name, not followed by a word
                    // character, dot, hyphen or colon; for a variable named a, "$a gt 0" matches
                    // while "$ab" and "$a.b" do not.
                    if (Regex.IsMatch(this.test, @"\$\s*" + Regex.Escape(v.Name) + @"(?![\w.\-:])"))
                    {
                        VariableSet.log.Error("Error: The Existence Assertion: " + Label + " . the existence-assertion expression has a variable dependency on a general variable or a fact variable.");
                        VariableSet.dts.ValidatedFormula = false;
                        return;
                    }
                }
            }

            if (variableFallBack == null)
            {
                variableFallBack = new Dictionary<string, XdmValue>();
            }
            try
            {
                this.EvaluateFactVariables(variableItems, variableSequences);
            }
            catch (Exception ex)
            {
                // A failure while collecting facts counts as not satisfied and returns without
                // calling BuildMessage4Expression.
                log4net.GlobalContext.Properties["assertionId"] = Id;
                log4net.GlobalContext.Properties["satisfied"] = "Exception";
                FormulaProcessor.log.Error("Assertion:" + this.Id + " message:" + ex.Message);
                formulaProcessor.assertionsNotSatisfied++;
                return;
            }

            combinationIsASequence = false;
            // Walks evaluation positions 0 to FactVariables.Count - 1, looking each name up in the
            // item order first and the sequence order second.
            for (int i = 0; i < this.FactVariables.Count; i++)
            {
                string varName = "";
                if (variableItemsEvaluationOrders.ContainsKey(i))
                {
                    combinationIsASequence = false;
                    varName = variableItemsEvaluationOrders[i];
                }
                else if (variableSequencesEvaluationOrders.ContainsKey(i))
                {
                    combinationIsASequence = true;
                    varName = variableSequencesEvaluationOrders[i];
                }
                if (combinationIsASequence)
                {
                    // For a sequence-valued variable only the first fact of each sequence is kept,
                    // so the count equals the number of sequences.
                    List<FactItem> factItems = new List<FactItem>();
                    foreach (List<FactItem> sequence in this.variableSequences[varName])
                    {
                        factItems.Add(sequence[0]);
                    }
                    this.variableAsItem.Add(factItems);
                }
                else
                {
                    this.variableAsItem.Add(this.variableItems[varName]);
                }
                this.variableNamesAsItem.Add(varName);
            }

            if (this.variableAsItem.Count != this.FactVariables.Count)
            {
                this.BuildMessage4Expression(false, formulaProcessor, new List<IExpressionVariable>());
                return;
            }

            List<List<FactItem>> cartesianFactItemList = new List<List<FactItem>>();
            bool isEmpty = true;
            // A variable with no facts is replaced by its fallback value as a single fact, giving
            // a count of 1; with no fallback the assertion is reported not satisfied at once.
            for (int i = 0; i < variableAsItem.Count; i++)
            {
                List<FactItem> factItems = new List<FactItem>(this.variableAsItem[i]);
                cartesianFactItemList.Add(factItems);
                if (factItems.Count == 0)
                {
                    if (variableFallBack.TryGetValue(this.variableNamesAsItem[i], out XdmValue value))
                    {
                        cartesianFactItemList[i].Add(new FactItem(value));
                    }
                    else
                    {
                        this.BuildMessage4Expression(false, formulaProcessor, new List<IExpressionVariable>());
                        return;
                    }
                }
                else
                {
                    isEmpty = false;
                }
            }
            // Still true when every variable was filled by fallback or when there are no fact
            // variables at all, and both cases report not satisfied.
            if (isEmpty == true)
            {
                this.BuildMessage4Expression(false, formulaProcessor, new List<IExpressionVariable>());
                return;
            }

            bool evaluate = true;
            for (int i = 0; i < cartesianFactItemList.Count; i++)
            {
                List<FactItem> factItems = cartesianFactItemList[i];
                // The test sees only the count; with two facts and the default test, 2 gt 0 yields
                // true.
                evaluate = XPath2ExpressionFactory.Instance.GetExpression(this.Test, "").EvaluateExpression<bool>(XPath2ExpressionContextFactory.Instance.GetExpressionContext(new XdmAtomicValue(factItems.Count)), null);
                // if any of the tuples evaluates to false, break now and output NOT satisfied
                if (evaluate == false)
                {
                    break;
                }
            }
            // Reports the last evaluated result, which is false as soon as any variable's count
            // fails the test.
            this.BuildMessage4Expression(evaluate, formulaProcessor, new List<IExpressionVariable>());
        }

        #endregion
    }
}
