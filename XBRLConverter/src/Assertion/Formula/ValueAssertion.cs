/*
 * Evaluates a value assertion against one instance document. It resets the per-run state inherited
 * from VariableSetAssertion and binds each fact variable to its candidate facts. It then
 * enumerates combinations of one candidate per variable and passes each surviving combination to
 * HandleNewCombinationExpression. Combinations are int arrays indexed by evaluation-order
 * position; each slot holds an index into that variable's candidate list, or -2 for a slot later
 * filled by the variable's fallback value. OrganizeCycle3 builds these combinations level by level
 * through CheckFact3 and the similarity checks, while OrganizeCycle2 and HandleCombinationOfFacts
 * form a separate path. CleanDataStorage empties most working collections when each
 * EvaluateAssertion call ends.
 */
using log4net;
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula
{
    /// <summary>
    /// Works on collections inherited from VariableSetAssertion, such as variableItems,
    /// variableAsItem, variableNamesAsItem and solitaryFactVariable, which every method below
    /// reads. The combination methods therefore depend on EvaluateAssertion having filled those
    /// collections first. They are only meaningful while that call is running, because its finally
    /// block clears them again.
    /// </summary>
    public class ValueAssertion : VariableSetAssertion
    {
        /// <summary>
        /// Set to null by CleanDataStorage when each evaluation ends.
        /// </summary>
        internal XPathSelector selector;	// The current XPath expression.

        /// <summary>
        /// Assigned at the start of EvaluateAssertion and read later by
        /// CheckIfCancellationRequested and HandleCombinationNew. Both methods rely on
        /// EvaluateAssertion having set it before they are reached.
        /// </summary>
        internal FormulaProcessor formulaProcessor;

        /// <summary>
        /// Holds fact-item combinations already passed on by HandleCombinationOfFacts, which
        /// CheckIfSimilarCombinationHandled uses to skip repeats. EvaluateAssertion assigns a new
        /// list before enumeration starts, and CleanDataStorage empties it afterwards. In this
        /// class only HandleCombinationOfFacts adds to it, so the OrganizeCycle3 path leaves it
        /// empty.
        /// </summary>
        public List<FactItem[]> HandledCombinations { get; set; }

        /// <summary>
        /// A value assertion's test expression is implicitly filtered
        /// by the values of its variables.
        /// </summary>
        /// <param name="resourceAssertion"></param>
        /// <param name="namespaces"></param>
        /// <param name="dts"></param>
        public ValueAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces,
            DTS dts)
            : base(resourceAssertion, namespaces, dts)
        { }

        /// <summary>
        /// Polls the processor's cancellation token between enumeration steps, treating a null
        /// token as not requested. Cancellation is reported by throwing XbrlException with this
        /// assertion's Id. Callers therefore leave through their exception handling rather than
        /// through a return value, and where that exception ends up depends on which try block
        /// surrounds the check.
        /// </summary>
        private void CheckIfCancellationRequested()
        {
            if (this.formulaProcessor.CancellationToken?.IsCancellationRequested ?? false)
            {
                throw new XbrlException($"Пользователь запросил прерывание вычисления текущей формулы {Id}");
            }
        }

        /// <summary>
        /// Runs the assertion once for one instance, in a fixed order: reset state, bind fact
        /// variables, fix the evaluation order, enumerate combinations, then CleanDataStorage in
        /// the finally block whatever the outcome. A failure while binding counts the assertion as
        /// not satisfied and returns. A failure inside enumeration, including cancellation, is
        /// logged and not rethrown. Other errors, such as an unresolved variable dependency or
        /// cancellation detected at the check before enumeration, reach the outer catch and go back
        /// to the caller.
        /// </summary>
        public override void EvaluateAssertion(InstanceDocument instance, FormulaProcessor formulaProcessor)
        {
            // The inherited collections may still hold data from an earlier assertion, so they are
            // emptied before binding starts. variableFallBack may still be null on the first run,
            // which is why the null-conditional call is used.
            variableItems.Clear();
            variableAsSequenceEntries.Clear();
            variableAsItem.Clear();
            variableNamesAsItem.Clear();
            parameterDictionary.Clear();
            dependencyGraph = new Graph();
            variableItemsEvaluationOrders.Clear();
            variableSequencesEvaluationOrders.Clear();
            variableFallBack?.Clear();

            // Stored before anything else runs, because CheckIfCancellationRequested and
            // HandleCombinationNew read this field rather than the parameter.
            this.formulaProcessor = formulaProcessor;

            // Writes one log entry per assertion with the processor's current formula index, the
            // Id and the test expression.
            FormulaProcessor.log.Info("\r\nAssertion #" + formulaProcessor.CurrentFormulaIndex + ", " + this.Id + " (\"" + this.test + "\")");

            // Evaluation counter passed by reference through the enumeration to
            // HandleNewCombinationExpression, so whatever the callee does to it carries over from
            // one combination to the next.
            int evaluationCounter = 1;
            // Namespaces come from the DTS formula linkbase for this run, replacing the current
            // value of the namespaces field.
            namespaces = VariableSet.dts.DtsFormula.Namespaces;
            dependencyGraph = new Graph();

            // Recreated on every run, because CleanDataStorage sets both caches to null at the end
            // of each evaluation and later code reads them.
            this.PairsFactsSuitableDict = new Dictionary<string, Dictionary<string, bool>>();
            this.PairsFactsSuitableDict2 = new Dictionary<FactItem, Dictionary<FactVariable, Dictionary<FactItem, Dictionary<FactVariable, bool>>>>();
            // Aspect bookkeeping held on each FactVariable is emptied here, so entries left from a
            // previous run are gone before the variables are evaluated again.
            foreach (FactVariable var in this.FactVariables)
            {
                var.AspectsCoveredInFilter?.Clear();
                var.AspectIncludeDimension?.Clear();
                var.AspectExcludeDimension?.Clear();
            }

            try
            {
                // Created only once and then reused; later runs clear it at the top of this method
                // instead of replacing it.
                if (this.variableFallBack == null)
                {
                    this.variableFallBack = new Dictionary<string, XdmValue>();
                }

                try
                {
                    // Start time used only to decide whether the binding step was slow enough to
                    // log.
                    DateTime dtEvaluakuateFactVariables = DateTime.Now;
                    // Binds the candidate facts into variableItems and the candidate sequences
                    // into variableSequences. The loop below reads both by variable name, together
                    // with the two evaluation-order dictionaries.
                    this.EvaluateFactVariables(variableItems, variableSequences);
                    // A log entry is written only when binding took more than three seconds, which
                    // keeps normal runs quiet.
                    if ((DateTime.Now - dtEvaluakuateFactVariables).TotalSeconds > 3)
                    {
                        FormulaProcessor.log.Info($@"EvaluateFactVariables long {this.Id} done in {(DateTime.Now - dtEvaluakuateFactVariables).ToString()} ms({dtEvaluakuateFactVariables.ToString()} - {DateTime.Now.ToString()})");
                    }
                }
                catch (Exception ex)
                {
                    // The log4net global context properties are set before logging, so the entry
                    // records this assertion's Id and an Exception outcome. Global context values
                    // stay in place for later entries until something overwrites them.
                    log4net.GlobalContext.Properties["assertionId"] = this.Id + " (evaluation " + evaluationCounter + ")";
                    log4net.GlobalContext.Properties["satisfied"] = "Exception";
                    formulaProcessor.LogAssertionException(this, ex, "Assertion:" + this.Id + " message:" + ex.Message);
                    // A binding failure counts toward the processor's unsatisfied assertions and
                    // ends this evaluation. The finally block still runs cleanup.
                    formulaProcessor.assertionsNotSatisfied++;
                    evaluationCounter++;
                    return;
                }


                if (FactVariables.Count > 0 && variableItems.Count == 0 && variableSequences.Count == 0)
                {
                    // we are done, since at least one variable had no possible matches. UboundAllowed=false
                    return;
                }

                // This check sits outside the inner try blocks, so a cancellation found here goes
                // to the outer catch and is rethrown to the caller instead of being logged.
                this.CheckIfCancellationRequested();

                // Now we have finished setting up our FactVariables. To improve
                // performance we now fix the order in which FactVariables will
                // be evaluated.

                // Result: a list of fact variable evaluation combination data.
                this.solitaryFactVariable = new FactVariableCombinationData[FactVariables.Count];

                // Walks evaluation positions 0 to Count-1. Each position is looked up first among
                // item variables and then among sequence variables, and the name found decides
                // which candidate list lands at index i of variableAsItem.
                bool varIsFromSequences = false;
                string varName = "";
                for (int i = 0; i < FactVariables.Count; i++)
                {
                    varName = "";

                    if (variableItemsEvaluationOrders.ContainsKey(i))
                    {
                        varIsFromSequences = false;
                        varName = variableItemsEvaluationOrders[i];
                    }
                    else if (variableSequencesEvaluationOrders.ContainsKey(i))
                    {
                        varIsFromSequences = true;
                        varName = variableSequencesEvaluationOrders[i];
                    }

                    // One FactVariableCombinationData is created per position, so
                    // solitaryFactVariable[i] always describes the variable whose candidates sit
                    // at variableAsItem[i].
                    this.solitaryFactVariable[i] = new FactVariableCombinationData { Name = varName };

                    // Attaches the FactVariable definition with this name. Its filters are
                    // consulted here and again throughout the enumeration.
                    this.solitaryFactVariable[i].SetVariable(this.GetFactVariable(solitaryFactVariable[i].Name, this));

                    // Each variable-dependent filter must point to a variable placed earlier in
                    // evaluation order, because enumeration sets the filter's model fact from that
                    // earlier variable's chosen value. For example, if the variable at position 2
                    // depends on the one at position 0, modelVariableIndex becomes 0. A dependency
                    // on position 3, or on a name that is not bound, leaves the index at -1 and
                    // aborts the run with an exception.
                    foreach (VariableDependentFilterCombinationData vdf in this.solitaryFactVariable[i].variableDependentFilters)
                    {
                        // Reset on every run so that an index left over from an earlier run is
                        // never reused.
                        vdf.modelVariableIndex = -1;
                        for (int j = 0; j < i; j++)
                        {
                            if (vdf.Filter != null && this.solitaryFactVariable[j].Name == vdf.Filter.Variable)
                            {
                                vdf.modelVariableIndex = j;
                                break;
                            }
                        }

                        if (vdf.modelVariableIndex == -1)
                        {
                            throw new Exception("Переменная \"" + this.solitaryFactVariable[i].Name + "\" зависит от переменной \"" + vdf.Filter.Variable + "\", но эта переменная ещё не подобрана!");
                        }
                    }

                    // A sequence variable enters the combination search through the first fact of
                    // each candidate sequence. Each sequence therefore counts as one candidate,
                    // and index k in variableAsItem corresponds to sequence k.
                    if (varIsFromSequences)
                    {
                        List<FactItem> fakeVariableItems = new List<FactItem>();

                        foreach (List<FactItem> seq in variableSequences[varName])
                        {
                            fakeVariableItems.Add(seq[0]);
                        }

                        variableAsItem.Add(fakeVariableItems);
                    }
                    else
                    {
                        // Item variables add their candidate list directly, which keeps
                        // variableAsItem and variableNamesAsItem parallel and indexed by
                        // evaluation position.
                        variableAsItem.Add(variableItems[varName]);
                    }

                    variableNamesAsItem.Add(varName);
                }

                VariableSet.log.Debug(variableAsItem.Count);
                try
                {
                    // Builds one log line listing each variable with its candidate count. For
                    // example, variables a and b with 3 and 5 candidates give the entries a(3) and
                    // b(5).
                    string variablesForCardesian = "Переменные для подбора комбинаций: ";

                    for (int i = 0; i < variableAsItem.Count; i++)
                    {
                        variablesForCardesian = $@"{variablesForCardesian} {variableNamesAsItem[i]}({variableAsItem[i].Count}) ";
                    }
                    // Removes the trailing space left after the last entry, or after the prefix
                    // when there are no variables.
                    variablesForCardesian = variablesForCardesian.Remove(variablesForCardesian.Length - 1);
                    FormulaProcessor.log.Info(variablesForCardesian);

                    bool exitOrganize = false;
                    DateTime dtOrganizeStart = DateTime.Now;
                    // A new list is assigned before enumeration, so repeat detection never sees
                    // combinations from a previous run.
                    HandledCombinations = new List<FactItem[]>();
                    // The array is a shared buffer with one slot per variable, which
                    // OrganizeCycle3 overwrites for each combination it evaluates. A false result
                    // means that evaluation asked to stop, and the method returns before the step
                    // for an empty variable set.
                    exitOrganize = OrganizeCycle3(ref evaluationCounter, new FactItemForCombination[variableAsItem.Count]);
                    FormulaProcessor.log.Info($@"Перебор комбинаций завершен за {(DateTime.Now - dtOrganizeStart).ToString()} мс ({dtOrganizeStart.ToString()} - {DateTime.Now.ToString()})");
                    if (!exitOrganize)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Enumeration errors, including a cancellation thrown inside OrganizeCycle3,
                    // are logged against this assertion rather than rethrown. Execution then
                    // continues to the empty-set check and to cleanup.
                    this.formulaProcessor.LogAssertionException(this, ex, "\n\n\n Ошибка при проверке комбинаций:" + this.Id + "   " + this.test + ex.Message);
                }

                // If there are no variables, we need to process the empty variable set.
                if (FactVariables.Count == 0)
                {
                    // With no fact variables, variableAsItem is empty and OrganizeCycle3 returns
                    // true at once. The test is then evaluated exactly once, with an empty fact
                    // array.
                    this.HandleNewCombinationExpression(formulaProcessor, ref evaluationCounter, new FactItem[0]);
                }
            } // try
            catch (Exception e)
            {
                throw e;
            } // catch (Exception e)
            finally
            {
                // Runs on every exit path, including the early returns and rethrown errors, so the
                // per-run collections are released even after a failure.
                CleanDataStorage();
            }
        }

        /// <summary>
        /// Неиспользуемые данные очистить. Чтоб не висели в памяти.
        /// Лучше сделать так, чтобы они не создавались и не попадали в память. Эта функция как бэкап
        /// </summary>
        private void CleanDataStorage()
        {
            // Empties the working collections left by the last evaluation. It does not clear
            // variableFallBack, which EvaluateAssertion clears at its start instead.
            variableItems.Clear();
            variableAsSequenceEntries.Clear();
            variableItemsEvaluationOrders.Clear();
            variableSequencesEvaluationOrders.Clear();
            variableSequences.Clear();
            variableAsItem.Clear();
            variableNamesAsItem.Clear();
            parameterDictionary.Clear();
            // dependencyGraph, solitaryFactVariable, selector and both pair caches are set to null
            // rather than emptied. Any use of them must come after EvaluateAssertion has recreated
            // them.
            dependencyGraph = null;
            gVCurrentEvaluationList.Clear();
            if (this.HandledCombinations != null)
            {
                this.HandledCombinations.Clear();
            }
            this.solitaryFactVariable = null;
            this.selector = null;
            // Both dictionaries are expected to be non-null here. EvaluateAssertion creates them
            // before entering the try block whose finally calls this method.
            this.PairsFactsSuitableDict.Clear();
            this.PairsFactsSuitableDict = null;
            this.PairsFactsSuitableDict2.Clear();
            this.PairsFactsSuitableDict2 = null;
        }

        /// <summary>
        /// Builds a combination array of length kol. Without cur, every slot is -2, meaning no
        /// candidate is chosen. With cur, the first kol entries are copied so the caller can extend
        /// the copy without changing the original; for example, kol 3 and cur [1,-2,4] give a
        /// separate [1,-2,4]. cur needs at least kol entries.
        /// </summary>
        private int[] CopyCombination(int kol, int[] cur = null)
        {
            int[] newCombination = new int[kol];
            if (cur == null)
            {
                for (int i = 0; i < kol; i++)
                {
                    newCombination[i] = -2;
                }
            }
            else
            {
                for (int i = 0; i < kol; i++)
                {
                    newCombination[i] = cur[i];
                }
            }
            return newCombination;
        }

        /// <summary>
        /// Не используется, но проработан.
        /// </summary>
        /// <param name="k"></param>
        /// <param name="cartesianProductItem"></param>
        /// <returns></returns>
        private bool OrganizeCycle2(ref int k, FactItemForCombination[] cartesianProductItem)
        {
            // Anchors each non-fallback value j of each variable i and extends it over every later
            // variable kTer. It keeps a list of partial combinations that grows or splits as
            // filters and implicit filtering accept candidates. Finished combinations have their
            // -2 slots filled from fallbacks and go to HandleCombinationOfFacts, which drops
            // repeats. An empty variable list yields no combinations and returns true.
            if (variableAsItem.Count < 1) return true;

            for (int i = 0; i < variableAsItem.Count; i++)
            {
                XdmValue fbValue;
                // A variable with no candidates and no fallback can never be bound, so no
                // combination could be complete and the method returns without evaluating
                // anything.
                if (variableAsItem[i].Count == 0 && !variableFallBack.TryGetValue(variableNamesAsItem[i], out fbValue))
                {
                    return true;
                }
            }

            // Read once into a local because the nested loops consult it for every candidate.
            bool implicitFiltering = this.ImplicitFiltering; // для внутренних циклов
            bool tstm = true;

            for (int i = 0; i < variableAsItem.Count; i++)
            {
                for (int j = 0; j < variableAsItem[i].Count; j++)
                {
                    // Checked at every loop level so that a long enumeration can be interrupted
                    // partway through.
                    CheckIfCancellationRequested();
                    if (!variableAsItem[i][j].IsFallback)
                    {

                        // currentlyHandled holds the partial combinations grown from the anchor.
                        // currentlyAllrr is a working copy from which extended combinations are
                        // removed, so whatever remains in it were not extended by the current
                        // kTer.
                        List<int[]> currentlyHandled = new List<int[]>();
                        List<int[]> currentlyAllrr = new List<int[]>();
                        int[] par = CopyCombination(variableAsItem.Count, null);


                        par[i] = j;
                        currentlyHandled.Add(par);
                        // par binds only position i, and every modelVariableIndex of variable i is
                        // below i. A variable at i with any variable-dependent filter therefore
                        // meets a -2 slot, and the break below leaves the j loop.
                        if (currentlyHandled.Count == 1)
                        {
                            bool stopj = false;
                            foreach (VariableDependentFilterCombinationData vdf in this.solitaryFactVariable[i].variableDependentFilters)
                            {
                                if (currentlyHandled[0][vdf.modelVariableIndex] != -2)
                                {
                                    vdf.Filter.SetModelFact(variableAsItem[vdf.modelVariableIndex][currentlyHandled[0][vdf.modelVariableIndex]]);
                                }
                                else
                                {
                                    stopj = true;
                                    break;
                                }
                            }
                            if (stopj)
                            {
                                break;
                            }
                        }
                        // Each later variable kTer is tried against all current partial
                        // combinations. newSatisfying collects the extensions found for this kTer.
                        for (int kTer = i + 1; kTer < variableAsItem.Count; kTer++)
                        {
                            CheckIfCancellationRequested();
                            List<int[]> newSatisfying = new List<int[]>();
                            currentlyAllrr.Clear();
                            foreach (int[] ints in currentlyHandled)
                            {
                                currentlyAllrr.Add(ints);
                            }
                            // With a single partial combination, the dependent filters' model
                            // facts are set once here. With several, they are set per combination
                            // inside the candidate loop. If a model variable is unbound in the
                            // single combination, this kTer is skipped.
                            if (currentlyHandled.Count == 1)
                            {
                                bool stopj = false;
                                foreach (VariableDependentFilterCombinationData vdf in this.solitaryFactVariable[kTer].variableDependentFilters)
                                {
                                    if (currentlyHandled[0][vdf.modelVariableIndex] != -2)
                                    {
                                        vdf.Filter.SetModelFact(variableAsItem[vdf.modelVariableIndex][currentlyHandled[0][vdf.modelVariableIndex]]);
                                    }
                                    else
                                    {
                                        stopj = true;
                                        break;
                                    }
                                }
                                if (stopj)
                                {
                                    continue;
                                }
                            }

                            bool fallBackUsed = false;
                            bool MatchToFB = false;

                            try
                            {
                                for (int l = 0; l < variableAsItem[kTer].Count; l++)
                                {
                                    CheckIfCancellationRequested();

                                    List<int[]> somefb = new List<int[]>();

                                    // Fallback placeholders among the candidates are never chosen
                                    // as values here. Slots left at -2 receive the fallback only
                                    // when the combination is finished.
                                    if (!variableAsItem[kTer][l].IsFallback)
                                    {
                                        tstm = true;
                                        MatchToFB = false;
                                        if (currentlyHandled.Count == 1)
                                        {
                                            foreach (VariableDependentFilterCombinationData vdf in this.solitaryFactVariable[kTer].variableDependentFilters)
                                            {
                                                if (!vdf.Filter.CheckMatch(variableAsItem[kTer][l]))
                                                {
                                                    tstm = false;
                                                    break;
                                                }
                                            }
                                            if (!tstm)
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // With several partial combinations, each combination
                                            // whose model fact makes a dependent filter accept
                                            // candidate l goes into somefb. If dependent filters
                                            // exist and no combination accepts the candidate, it
                                            // is skipped.
                                            bool variableDependentFilterExists = false;
                                            for (int p = 0; p < currentlyHandled.Count; p++)
                                            {
                                                CheckIfCancellationRequested();
                                                int[] curh = currentlyHandled[p];

                                                foreach (VariableDependentFilterCombinationData vdf in this.solitaryFactVariable[kTer].variableDependentFilters)
                                                {
                                                    variableDependentFilterExists = true;

                                                    if (curh[vdf.modelVariableIndex] != -2)
                                                    {
                                                        vdf.Filter.SetModelFact(variableAsItem[vdf.modelVariableIndex][curh[vdf.modelVariableIndex]]);
                                                        if (vdf.Filter.CheckMatch(variableAsItem[kTer][l]))
                                                        {
                                                            MatchToFB = true;
                                                            somefb.Add(curh);
                                                        }
                                                    }
                                                }
                                            }
                                            if (variableDependentFilterExists && somefb.Count == 0)
                                            {
                                                continue;
                                            }
                                        }

                                        // When no dependent filter matched, the candidate is
                                        // weighed against every current partial combination.
                                        if (!MatchToFB)
                                        {
                                            somefb.AddRange(currentlyHandled);
                                        }

                                        if (somefb.Count == 1)
                                        {
                                            foreach (Filter flt in this.solitaryFactVariable[kTer].Variable.Filters)
                                            {
                                                if (flt.DependOnFactVariableValue)
                                                {
                                                    // fixedFacts holds the facts chosen for variables
                                                    // before kTer, with null in slots still at -2.
                                                    // Filters that depend on other variables' values
                                                    // compare the candidate against this array.
                                                    FactItem[] fixedFacts = new FactItem[kTer];
                                                    for (int ii = 0; ii < kTer; ii++)
                                                    {
                                                        if (somefb[0][ii] >= 0)
                                                        {
                                                            fixedFacts[ii] = variableAsItem[ii][somefb[0][ii]];
                                                        }
                                                    }

                                                    if (!flt.CheckMatch(this, variableAsItem[kTer][l], fixedFacts))
                                                    {
                                                        tstm = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!tstm)
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            MatchToFB = false;
                                            List<int[]> someFC = new List<int[]>();
                                            bool anyse = false;
                                            for (int kok = 0; kok < somefb.Count; kok++)
                                            {
                                                int[] _curh = somefb[kok];

                                                foreach (Filter flt in this.solitaryFactVariable[kTer].Variable.Filters)
                                                {
                                                    if (flt.DependOnFactVariableValue)
                                                    {
                                                        anyse = true;
                                                        FactItem[] fixedFacts = new FactItem[kTer];
                                                        for (int ii = 0; ii < kTer; ii++)
                                                        {
                                                            if (_curh[ii] >= 0)
                                                            {
                                                                fixedFacts[ii] = variableAsItem[ii][_curh[ii]];
                                                            }
                                                        }

                                                        if (!flt.CheckMatch(this, variableAsItem[kTer][l], fixedFacts))
                                                        {
                                                            MatchToFB = true;
                                                            someFC.Add(_curh);
                                                        }
                                                    }
                                                }
                                            }
                                            if (anyse && someFC.Count == 0)
                                            {
                                                continue;
                                            }
                                            else if (anyse)
                                            {
                                                somefb.Clear();
                                                somefb.AddRange(someFC);
                                            }
                                        }

                                        if (tstm)
                                        {
                                            // Implicit filtering first compares the candidate's
                                            // uncovered aspects with the anchor value j of
                                            // variable i only. The per-slot comparison below then
                                            // decides which earlier values the extension keeps.
                                            if (implicitFiltering && !MatchUncoveredAspect(variableAsItem[kTer][l],
                                                    variableAsItem[i][j], this,
                                                    solitaryFactVariable[kTer].Variable,
                                                    solitaryFactVariable[i].Variable))
                                            {
                                                tstm = false;
                                            }
                                            if (tstm)
                                            {
                                                // For each matching partial combination: if every
                                                // bound earlier value agrees on uncovered aspects,
                                                // the candidate extends a copy of that combination.
                                                // Otherwise a fresh combination keeps only the
                                                // agreeing values plus the candidate; for example,
                                                // [0,2,-2] with a disagreeing slot 1 becomes
                                                // [0,-2,l]. The source combination is removed from
                                                // currentlyAllrr either way.
                                                if (somefb.Count > 1)
                                                {
                                                    for (int p = 0; p < somefb.Count; p++)
                                                    {
                                                        int[] curh = somefb[p];
                                                        currentlyAllrr.Remove(curh);

                                                        int[] newPar1 = CopyCombination(variableAsItem.Count, curh);
                                                        int[] newPar2 = CopyCombination(variableAsItem.Count, null);
                                                        bool ismec = true;

                                                        if (implicitFiltering)
                                                        {
                                                            for (int iomr = 0; iomr < kTer; iomr++)
                                                            {
                                                                if (newPar1[iomr] >= 0)
                                                                {
                                                                    if (!MatchUncoveredAspect(variableAsItem[kTer][l],
                                                                            variableAsItem[iomr][newPar1[iomr]], this,
                                                                            solitaryFactVariable[kTer].Variable,
                                                                            solitaryFactVariable[iomr].Variable))
                                                                    {
                                                                        ismec = false;
                                                                    }
                                                                    else
                                                                    {
                                                                        newPar2[iomr] = newPar1[iomr];
                                                                    }
                                                                }
                                                            }
                                                        }


                                                        if (ismec)
                                                        {
                                                            newPar1[kTer] = l;
                                                            newSatisfying.Add(newPar1);
                                                        }
                                                        else
                                                        {
                                                            newPar2[kTer] = l;
                                                            newSatisfying.Add(newPar2);
                                                        }
                                                    }
                                                }
                                                else if (somefb.Count == 1)
                                                {
                                                    // Same handling as the branch above, applied to the
                                                    // single matching combination.
                                                    int[] newPar1 = CopyCombination(variableAsItem.Count, somefb[0]);
                                                    currentlyAllrr.Remove(somefb[0]);

                                                    int[] newPar2 = CopyCombination(variableAsItem.Count, null);
                                                    bool ismec = true;
                                                    if (implicitFiltering)
                                                    {
                                                        for (int iomr = 0; iomr < kTer; iomr++)
                                                        {
                                                            if (newPar1[iomr] >= 0)
                                                            {
                                                                if (!MatchUncoveredAspect(variableAsItem[kTer][l],
                                                                        variableAsItem[iomr][newPar1[iomr]], this,
                                                                        solitaryFactVariable[kTer].Variable,
                                                                        solitaryFactVariable[iomr].Variable))
                                                                {
                                                                    ismec = false;
                                                                }
                                                                else
                                                                {
                                                                    newPar2[iomr] = newPar1[iomr];
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (ismec)
                                                    {
                                                        newPar1[kTer] = l;
                                                        newSatisfying.Add(newPar1);
                                                    }
                                                    else
                                                    {
                                                        newPar2[kTer] = l;
                                                        newSatisfying.Add(newPar2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (FactVariableValueNotFound)
                            {
                                for (int uk = 0; uk < currentlyAllrr.Count; uk++)
                                {
                                    int[] _cur = currentlyAllrr[uk];
                                    currentlyAllrr.Remove(_cur);
                                }

                                fallBackUsed = true;
                            }


                            // When anything was extended or a filter reported a missing value, the
                            // working list becomes the unextended combinations followed by the new
                            // ones, so the next kTer starts from both. If nothing changed,
                            // currentlyHandled stays as it was. A reported missing value also ends
                            // the kTer loop for this anchor.
                            if (newSatisfying.Any() | fallBackUsed)
                            {
                                currentlyHandled.Clear();
                                for (int kermm = 0; kermm < currentlyAllrr.Count; kermm++)
                                {
                                    currentlyHandled.Add(currentlyAllrr[kermm]);
                                }
                                for (int kermm = 0; kermm < newSatisfying.Count; kermm++)
                                {
                                    currentlyHandled.Add(newSatisfying[kermm]);
                                }
                            }

                            if (fallBackUsed)
                            {
                                break;
                            }
                        }
                        // Each finished combination is checked once more when the anchor is the
                        // last variable, since the extension loop never ran for it. The -2 slots
                        // are then filled from fallbacks, and a slot without a fallback drops the
                        // combination.
                        if (currentlyHandled.Any())
                        {
                            for (int kermm = 0; kermm < currentlyHandled.Count; kermm++)
                            {
                                CheckIfCancellationRequested();
                                bool ompj = true;
                                par = currentlyHandled[kermm];
                                if (i == variableAsItem.Count - 1)
                                {
                                    foreach (VariableDependentFilterCombinationData vdf in this.solitaryFactVariable[i].variableDependentFilters)
                                    {
                                        if (currentlyHandled[0][vdf.modelVariableIndex] != -2)
                                        {
                                            vdf.Filter.SetModelFact(variableAsItem[vdf.modelVariableIndex][par[vdf.modelVariableIndex]]);
                                            if (!vdf.Filter.CheckMatch(variableAsItem[i][par[i]]))
                                            {
                                                ompj = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            ompj = false;
                                            break;
                                        }
                                    }

                                    foreach (Filter flt in this.solitaryFactVariable[i].Variable.Filters)
                                    {
                                        if (flt.DependOnFactVariableValue)
                                        {
                                            FactItem[] otherItems = new FactItem[i];
                                            for (int ii = 0; ii < i; ii++)
                                            {
                                                if (par[ii] >= 0)
                                                {
                                                    otherItems[ii] = variableAsItem[ii][par[ii]];
                                                }
                                            }

                                            try
                                            {
                                                if (!flt.CheckMatch(this, variableAsItem[i][par[i]], otherItems))
                                                {
                                                    ompj = false;
                                                    break;
                                                }
                                            }
                                            catch (FactVariableValueNotFound)
                                            {
                                                ompj = false;
                                                break;
                                            }
                                        }
                                    }
                                }


                                if (ompj)
                                    for (int kp = 0; kp < variableAsItem.Count; kp++)
                                    {
                                        if (par[kp] == -2)
                                        {
                                            XdmValue fbValue;
                                            if (variableFallBack.TryGetValue(variableNamesAsItem[kp], out fbValue))
                                            {
                                                // A fallback value is wrapped in a new FactItem so
                                                // that it can occupy a slot like any candidate fact.
                                                cartesianProductItem[kp] = new FactItemForCombination(new FactItem(fbValue),
                                                    kp > 0 ? cartesianProductItem[kp - 1] : null, kp,
                                                    0);
                                                continue;
                                            }
                                            else
                                            {
                                                ompj = false;
                                                break;
                                            }
                                        }

                                        cartesianProductItem[kp] = new FactItemForCombination(variableAsItem[kp][par[kp]],
                                            kp > 0 ? cartesianProductItem[kp - 1] : null, kp);
                                    }

                                if (ompj)
                                {
                                    // The buffer's FactItems are copied into a new array, so a
                                    // combination stored by HandleCombinationOfFacts is unaffected
                                    // when the buffer is overwritten. A false result stops the
                                    // whole enumeration.
                                    if (!HandleCombinationOfFacts(ref k, cartesianProductItem.Select(f => f.FactItem).ToArray()))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Проверяет уже обработанную комбинацию на то, что она содержится в текущей комбинации
        /// </summary>
        /// <param name="numOfVariables"></param>
        /// <param name="currentCombination"></param>
        /// <param name="handledCombinations"></param>
        /// <returns></returns>
        private bool CheckIfSimilarCombinationExisis3(int numOfVariables, int[] currentCombination, List<int[]> handledCombinations)
        {
            // Starts at slot 0 and checks slots 0 through numOfVariables inclusive.
            return CheckIfSimilarCombinationExisis3(0,
                                                    numOfVariables,
                                                    currentCombination,
                                                    handledCombinations);
        }

        /// <summary>
        /// Проверяет уже обработанную комбинацию на то, что она содержится в текущей комбинации
        /// </summary>
        /// <param name="numOfVariables"></param>
        /// <param name="currentCombination"></param>
        /// <param name="handledCombinations"></param>
        /// <returns></returns>
        private bool CheckIfSimilarCombinationExisis3(int numOfVariable, int numOfVariables, int[] currentCombination, List<int[]> handledCombinations)
        {
            // Narrows handledCombinations slot by slot. A bound slot in currentCombination keeps
            // only entries with the same index there, and a -2 slot keeps all entries. The result
            // is true if any stored entry survives through slot numOfVariables. For example,
            // current [3,-2,5] against stored [3,7,5] is true, while stored [3,-2,4] gives false
            // at slot 2. An empty list gives false at any depth.
            if (handledCombinations.Count == 0)
            {
                return false;
            }

            List<int[]> suitable;
            if (currentCombination[numOfVariable] == -2) // в текущей комбинации переменная отсутствует
            {
                suitable = handledCombinations;
            }
            else
            {
                suitable = handledCombinations.Where(h => h[numOfVariable] == currentCombination[numOfVariable]).ToList();
            }

            // Recursion stops once slot numOfVariables has been filtered, so the current
            // combination and every stored entry need more than numOfVariables slots.
            if (numOfVariable < numOfVariables)
            {
                return CheckIfSimilarCombinationExisis3(numOfVariable + 1, 
                                                        numOfVariables, 
                                                        currentCombination, 
                                                        suitable);
            }

            return suitable.Count != 0;
        }

        /// <summary>
        /// Decides whether value valIndex of variable varIndex may extend currentCombination, whose
        /// slots below varIndex hold chosen indices or -2. False rejects just this value, unless
        /// rejectWholeCombination is also set, which tells the caller that no further value can
        /// pass with this combination. True with foundNewCombination means implicit filtering kept
        /// the value only by dropping some earlier values, and newCombination holds that reduced
        /// combination; otherwise newCombination stays all -2.
        /// </summary>
        private bool CheckFact3(int varIndex, int valIndex, int[] currentCombination, out bool rejectWholeCombination, out bool foundNewCombination, out int[] newCombination)
        {
            rejectWholeCombination = false;
            foundNewCombination = false;
            // Инициализация значением "отсутствует переменная"
            newCombination = CopyCombination(variableAsItem.Count, null);

            // A variable-dependent filter compares the candidate with the fact chosen for its
            // model variable. If that variable sits at -2, or the filter reports a missing value,
            // the outcome cannot change for any other value, so the whole combination is rejected.
            foreach (VariableDependentFilterCombinationData vdf in this.solitaryFactVariable[varIndex].variableDependentFilters)
            {
                if (currentCombination[vdf.modelVariableIndex] != -2)
                {
                    vdf.Filter.SetModelFact(variableAsItem[vdf.modelVariableIndex][currentCombination[vdf.modelVariableIndex]]);
                    try
                    {
                        if (!vdf.Filter.CheckMatch(variableAsItem[varIndex][valIndex]))
                        {
                            return false;
                        }
                    }
                    catch (FactVariableValueNotFound)
                    {
                        rejectWholeCombination = true;
                        return false;
                    }
                }
                else
                {
                    rejectWholeCombination = true;
                    return false;
                }
            }

            // Other value-dependent filters receive the facts chosen so far, with null for -2
            // slots. VariableDependentFilter instances are excluded because the loop above has
            // already applied them.
            foreach (Filter flt in this.solitaryFactVariable[varIndex].Variable.Filters)
            {
                if (flt.DependOnFactVariableValue && !(flt is VariableDependentFilter))
                {
                    FactItem[] fixedFacts = new FactItem[varIndex];
                    for (int ii = 0; ii < varIndex; ii++)
                    {
                        if (currentCombination[ii] != -2)
                        {
                            fixedFacts[ii] = variableAsItem[ii][currentCombination[ii]];
                        }
                    }

                    try
                    {
                        if (!flt.CheckMatch(this, variableAsItem[varIndex][valIndex], fixedFacts))
                        {
                            return false;
                        }
                    }
                    catch (FactVariableValueNotFound)
                    {
                        rejectWholeCombination = true;
                        return false;
                    }
                }
            }

            // Implicit filtering compares uncovered aspects with each bound earlier value. A
            // mismatch with a variable that lacks a fallback rejects the value. A mismatch with a
            // variable that has one leaves that slot at -2 so the fallback can stand in. For
            // example, current [2,4] at varIndex 2 and valIndex 1, with slot 0 matching and slot 1
            // mismatching but having a fallback, gives [2,-2,1].
            if (ImplicitFiltering)
            {
                bool implicitlyMatched = true;
                for (int i = 0; i < varIndex; i++)
                {
                    if (currentCombination[i] != -2)
                    {
                        if (!MatchUncoveredAspect(variableAsItem[varIndex][valIndex],
                                variableAsItem[i][currentCombination[i]], this,
                                solitaryFactVariable[varIndex].Variable,
                                solitaryFactVariable[i].Variable))
                        {
                            XdmValue fbValue;
                            if (!variableFallBack.TryGetValue(variableNamesAsItem[i], out fbValue))
                            {
                                return false;
                            }
                            else
                            {
                                implicitlyMatched = false;
                            }
                        }
                        else
                        {
                            newCombination[i] = currentCombination[i];
                        }
                    }
                }

                if (!implicitlyMatched)
                {
                    // newCombination[varIndex] is still -2 at this point, so the test asks whether
                    // any earlier value survived. If every bound earlier value mismatched, the
                    // candidate is rejected.
                    if (newCombination.Any(p => p != -2))
                    {
                        newCombination[varIndex] = valIndex;
                        foundNewCombination = true;
                        return true;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds combinations level by level. RememberedCombinations[v] holds partial combinations
        /// covering variables 0 to v, each extended from level v-1 through CheckFact3, with -2
        /// marking a variable to be filled by its fallback. The last level is then turned into
        /// FactItem arrays and evaluated. Returns false as soon as HandleCombinationNew does, and
        /// true otherwise, including when nothing was evaluated.
        /// </summary>
        private bool OrganizeCycle3(ref int k, FactItemForCombination[] cartesianProductItem)
        {
            if (variableAsItem.Count < 1) return true;

            // Проверка реализуемости, если отсутствует фолбэк хоть для одной переменной
            for (int i = 0; i < variableAsItem.Count; i++)
            {
                XdmValue fbValue;
                // A variable with neither candidates nor a fallback makes every combination
                // incomplete, so the method returns true without evaluating anything.
                if (variableAsItem[i].Count == 0 && !variableFallBack.TryGetValue(variableNamesAsItem[i], out fbValue))
                {
                    return true;
                }
            }

            List<int[]>[] RememberedCombinations = new List<int[]>[variableAsItem.Count];
            int[] nullCombination = CopyCombination(variableAsItem.Count, null);

            if (RememberedCombinations[0] == null)
            {
                RememberedCombinations[0] = new List<int[]>();
            }

            // Level 0 holds one combination per non-fallback value of the first variable. It also
            // holds an all -2 combination, so later levels can start with the first variable
            // unbound. Such combinations reach evaluation only when the first variable has a
            // fallback, because the final pass drops -2 slots that have none.
            for (int j = 0; j < variableAsItem[0].Count; j++)
            {
                if (!variableAsItem[0][j].IsFallback)
                {
                    int[] par = CopyCombination(variableAsItem.Count, null);
                    par[0] = j;
                    RememberedCombinations[0].Add(par);
                }
            }
            RememberedCombinations[0].Add(CopyCombination(variableAsItem.Count, null));

            for (int varIndex = 1; varIndex < variableAsItem.Count; varIndex++)
            {
                this.CheckIfCancellationRequested();

                FormulaProcessor.log.Debug($@"Поиск комбинаций для значений переменной {variableNamesAsItem[varIndex]}");

                // Only the previous level is read, so each level is derived solely from the one
                // before it.
                List<int[]> localCombinations = RememberedCombinations[varIndex - 1];
                // If the previous level was never created, the search ends. The final level is
                // then null and nothing is evaluated.
                if (localCombinations == null)
                {
                    break;
                }

                List<int[]> newSatisfying = new List<int[]>();
                foreach (int[] localCombination in localCombinations)
                {
                    // Records whether this combination gained an extension stored at the current
                    // level. It controls the fallback carry-over below.
                    bool anyonePassed = false;

                    XdmValue fbValue;
                    for (int valIndex = 0; valIndex < variableAsItem[varIndex].Count; valIndex++)
                    {
                        this.CheckIfCancellationRequested();

                        bool rejectWholeCombination = false;
                        bool foundNewCombination = false;
                        int[] implicitlyMatchedCombination;

                        // An accepted value has three outcomes. On the last variable, a reduced
                        // combination is queued in newSatisfying and merged after the level is
                        // done. A plain acceptance extends a copy of the combination with
                        // valIndex. A reduced combination for any earlier variable stores nothing
                        // for this value.
                        if (CheckFact3(varIndex, valIndex, localCombination, out rejectWholeCombination, out foundNewCombination, out implicitlyMatchedCombination))
                        {
                            int[] additionalCombination = null;
                            // если это последняя переменная и мы нашли совпадения с implicitlyMatchedCombination
                            if (foundNewCombination && varIndex == variableAsItem.Count - 1)
                            {
                                // возьмем эту, новую комбинацию, вместо конечной
                                newSatisfying.Add(implicitlyMatchedCombination);
                            }
                            // если же дошли до конца или ничего нового не нашли, берем комбинацию как есть
                            else if (!foundNewCombination)
                            {
                                additionalCombination = CopyCombination(variableAsItem.Count, localCombination);
                                additionalCombination[varIndex] = valIndex;
                            }

                            if (RememberedCombinations[varIndex] == null)
                            {
                                RememberedCombinations[varIndex] = new List<int[]>();
                            }

                            // если нашли что-то новое, добавляем в список сохраненных
                            if (additionalCombination != null && !CheckIfSimilarCombinationExisis3(varIndex, additionalCombination, RememberedCombinations[varIndex]))
                            {
                                RememberedCombinations[varIndex].Add(additionalCombination);
                                anyonePassed = true;
                            }
                        }
                        else if (rejectWholeCombination)
                        {
                            // CheckFact3 found that no value can pass with this combination, so
                            // the remaining values are not tried.
                            break;
                        }
                    }

                    // Ensures the level list exists even when no value was tried, for example when
                    // the variable has no candidates.
                    if (RememberedCombinations[varIndex] == null)
                    {
                        RememberedCombinations[varIndex] = new List<int[]>();
                    }

                    // Для переменной нет подходящих значений, но она имеет фолбэк, и при этом localCombination не равна начальной
                    if (!anyonePassed
                        && variableFallBack.TryGetValue(variableNamesAsItem[varIndex], out fbValue)
                        && !localCombination.Equals(nullCombination)
                        && !CheckIfSimilarCombinationExisis3(varIndex, localCombination, RememberedCombinations[varIndex]))
                    {
                        // The combination is carried forward unchanged with this variable at -2,
                        // so its fallback fills the slot at evaluation time.
                        RememberedCombinations[varIndex].Add(localCombination);
                    }
                }

                // Reduced combinations are merged only after every combination of the previous
                // level has been processed. Those already covered by a stored entry are skipped.
                List<int[]> implicitCombinationsFound = newSatisfying;

                if (implicitCombinationsFound.Any())
                {
                    foreach (int[] newSat in implicitCombinationsFound)
                    {
                        if (!CheckIfSimilarCombinationExisis3(varIndex, newSat, RememberedCombinations[varIndex]))
                        {
                            RememberedCombinations[varIndex].Add(newSat);
                        }
                    }
                }

                // Every variable except the last that has a fallback adds an all -2 combination,
                // so the next level can start again from an empty combination.
                if (varIndex != variableAsItem.Count - 1)
                {
                    XdmValue fbValue;
                    if (variableFallBack.TryGetValue(variableNamesAsItem[varIndex], out fbValue))
                    {
                        int[] fc = CopyCombination(variableAsItem.Count, null);
                        RememberedCombinations[varIndex].Add(fc);
                    }
                }

                FormulaProcessor.log.Debug($@"Найдены {RememberedCombinations[varIndex]?.Count ?? 0} комбинаций после обработки переменной {variableNamesAsItem[varIndex]}");
            }


            // Only the last level holds combinations that span every variable.
            List<int[]> usedForCombination = RememberedCombinations[variableAsItem.Count - 1];

            if (usedForCombination != null && usedForCombination.Any())
            {
                // cartesianProductItem is a shared buffer, and each combination overwrites its
                // slots from 0 upward, filling -2 slots with a FactItem wrapping the fallback. A
                // -2 slot without a fallback drops the combination, and a combination made only of
                // fallbacks is not evaluated. For example, [1,-2] with a fallback for the second
                // variable evaluates candidate 1 of the first variable together with that
                // fallback.
                foreach (int[] combination in usedForCombination)
                {
                    this.CheckIfCancellationRequested();

                    bool combinationIsOk = true;
                    bool combinationHasVariableValue = false;
                    for (int i = 0; i < variableAsItem.Count; i++)
                    {
                        if (combination[i] == -2)
                        {
                            XdmValue fbValue;
                            if (variableFallBack.TryGetValue(variableNamesAsItem[i], out fbValue))
                            {
                                cartesianProductItem[i] = new FactItemForCombination(new FactItem(fbValue),
                                    i > 0 ? cartesianProductItem[i - 1] : null, i,
                                    0);
                                continue;
                            }
                            else
                            {
                                combinationIsOk = false;
                                break;
                            }
                        }

                        combinationHasVariableValue = true;
                        cartesianProductItem[i] = new FactItemForCombination(variableAsItem[i][combination[i]],
                            i > 0 ? cartesianProductItem[i - 1] : null, i);
                    }

                    if (combinationIsOk && combinationHasVariableValue)
                    {
                        // A new array of the buffer's FactItems is passed for each combination. A
                        // false result stops the search and is returned to EvaluateAssertion.
                        if (!HandleCombinationNew(ref k, cartesianProductItem.Select(f => f.FactItem).ToArray()))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Passes a finished combination on for evaluation at most once. A combination matching one
        /// already in HandledCombinations, or made only of fallback items, is skipped and true is
        /// returned. Otherwise it is recorded before evaluation, and a false result from
        /// HandleCombinationNew is returned so the caller stops enumerating.
        /// </summary>
        private bool HandleCombinationOfFacts(ref int k, FactItem[] usedFact)
        {
            bool asOk = false;

            if (this.CheckIfSimilarCombinationHandled(usedFact, 0, HandledCombinations, variableNamesAsItem.Count))
            {
                return true;
            }

            asOk = true;

            // With no variables, asOk becomes false, and nothing is recorded or evaluated.
            asOk &= 0 < variableNamesAsItem.Count;

            if (usedFact.FirstOrDefault(f => !f.IsFallback) == null)
            {
                return true;
            }

            if (asOk)
            {
                HandledCombinations.Add(usedFact);
                if (!this.HandleCombinationNew(ref k, usedFact))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Narrows handledCombinations slot by slot using reference equality of FactItem objects,
        /// with a fallback item in usedFact matching any stored item in that slot. Slots 0 through
        /// numOfVariables - 1 are checked. The result is true if some stored combination agrees at
        /// every non-fallback slot; an empty list gives false.
        /// </summary>
        private bool CheckIfSimilarCombinationHandled(FactItem[] usedFact, int numOfVariable, List<FactItem[]> handledCombinations, int numOfVariables)
        {
            if (handledCombinations.Count == 0)
            {
                return false;
            }

            List<FactItem[]> suitable;
            if (usedFact[numOfVariable].IsFallback)
            {
                suitable = handledCombinations;
            }
            else
            {
                // Because the comparison is by reference, two distinct FactItem objects for the
                // same fact count as different.
                suitable = handledCombinations.Where(h => object.ReferenceEquals(h[numOfVariable], usedFact[numOfVariable])).ToList();
            }

            if (numOfVariable < numOfVariables - 1)
            {
                return CheckIfSimilarCombinationHandled(usedFact, numOfVariable + 1, suitable, numOfVariables);
            }

            return suitable.Count != 0;
        }

        /// <summary>
        /// The single route from both enumeration paths to the inherited
        /// HandleNewCombinationExpression, using the processor stored by EvaluateAssertion. k is
        /// the shared evaluation counter, and a false result ends enumeration in every caller.
        /// </summary>
        private bool HandleCombinationNew(ref int k, FactItem[] usedFacts)
        {
            return this.HandleNewCombinationExpression(this.formulaProcessor, ref k, usedFacts);
        }
    }
}
