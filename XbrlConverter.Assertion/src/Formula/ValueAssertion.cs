/*
 * Evaluates a value assertion against an instance document. It clears the per-run state inherited
 * from VariableSetAssertion, has EvaluateFactVariables fill the candidate facts, lines the
 * candidates up in evaluation order in variableAsItem, variableNamesAsItem and
 * solitaryFactVariable, and then runs HandleNewCombinationExpression once per fact combination
 * until one call returns false. GetCombinationsInt builds the combinations one variable at a time,
 * checking variable-dependent filters against earlier variables and, with implicit filtering,
 * grouping earlier combinations by fact aspects and filling gaps with fallback values.
 * OrganizeCycle3, CheckFact3 and the numbered similarity checks do the same work on arrays of
 * candidate indices, where -2 marks a variable with no chosen fact. All of them read state that
 * EvaluateAssertion builds, so they must run after its candidate-building steps and before
 * CleanDataStorage, which nulls solitaryFactVariable.
 */
namespace XbrlConverter.Assertion.Formula;

using System;
using System.Collections.Generic;
using System.Linq;
using Instance;
using log4net;
using Saxon.Api;
using Taxonomy;
using XbrlConverter.Assertion.Formula.Filters;
using XbrlConverter.Assertion.Formula.ImplicitFilter;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Utilities;

public class ValueAssertion : VariableSetAssertion
{
    /// <summary>
    /// EvaluateAssertion replaces this with a new empty list at the start of each combination pass,
    /// and CleanDataStorage clears it when the run ends; CheckIfSimilarCombinationHandled works on
    /// lists of this same FactItem[] shape.
    /// </summary>
    public List<FactItem[]> HandledCombinations
    {
        get;
        set;
    }

    /// <summary>
    /// CleanDataStorage sets this to null at the end of every evaluation.
    /// </summary>
    internal XPathSelector selector;
    /// <summary>
    /// Assigned at each EvaluateAssertion call; it must be set before
    /// CheckIfTimeoutOrCancellationRequested or HandleCombinationNew run, because both dereference
    /// it.
    /// </summary>
    internal FormulaProcessor formulaProcessor;
    /// <summary>
    /// Buckets of index combinations used by the -2 based deduplication, keyed by a combination's
    /// value at the variable being added; bucket -2 receives every recorded combination. A
    /// HashSet&lt;int[]&gt; compares arrays by reference, so two arrays with equal contents are
    /// separate entries.
    /// </summary>
    private Dictionary<int, HashSet<int[]>> handledCombinationsDict = new Dictionary<int, HashSet<int[]>>();

    public ValueAssertion(Resource resourceAssertion, Dictionary<string, string> namespaces, DTS dts) : base(resourceAssertion, namespaces, dts)
    {
    }

    /// <summary>
    /// Called between the steps of combination building, so a cancel request or an expired timeout
    /// stops long loops. A null token yields null from ?. and so never counts as a cancel; a cancel
    /// raises XbrlException with the assertion Id.
    /// </summary>
    public void CheckIfTimeoutOrCancellationRequested()
    {
        if (formulaProcessor.CancellationToken?.IsCancellationRequested == true)
        {
            throw new XbrlException($"Пользователь запросил прерывание вычисления текущей формулы {Id}");
        }

        Monitor.CheckTimeout();
    }

    public override void EvaluateAssertion(InstanceDocument instance, FormulaProcessor formulaProcessor)
    {
        // Empties the collections left by an earlier evaluation of this object so no candidates or
        // orders leak into this run; the null-conditional clears cover fields that may not exist
        // yet, such as variableFallBack, which is created below when null.
        variableItems.Clear();
        variableAsSequenceEntries.Clear();
        variableAsItem.Clear();
        variableNamesAsItem.Clear();
        dependencyGraph = new Graph();
        variableItemsEvaluationOrders.Clear();
        variableSequencesEvaluationOrders.Clear();
        variableFallBack?.Clear();
        variableFactsCheckers?.Clear();
        factXdmArrayToOriginalSequenceFacts?.Clear();
        handledCombinationsDict?.Clear();

        // The monitor is reset on every run but started only when the processor has a timeout, so
        // CheckTimeout has a fresh state either way.
        Monitor.Reset();

        this.formulaProcessor = formulaProcessor;

        FormulaProcessor.log.Info($"\r\nAssertion #{formulaProcessor.CurrentFormulaIndex.ToString()}, {Id} (\"{test}\")");
        // Counter passed by ref to the combination handlers; it also labels the log context as
        // "evaluation N" when variable evaluation fails.
        var repeat = 1;

        // Replaces the namespaces handed to the constructor with the formula linkbase namespaces
        // of the DTS, so XPath evaluation in this run uses those prefixes.
        namespaces = dts.DtsFormula.Namespaces;
        dependencyGraph = new Graph();
        if (formulaProcessor.TimeoutMin.HasValue)
        {
            //обработка очень больших файлов, которая иначе длилась бы неприемлемо долго
            Monitor.Start(formulaProcessor.TimeoutMin.Value, Id);
        }

        // Aspect coverage and included/excluded dimensions are collected per run, so they are
        // emptied before the variables are evaluated again.
        foreach (var variable in this.FactVariables)
        {
            variable.AspectsCoveredInFilter?.Clear();
            variable.AspectIncludeDimension?.Clear();
            variable.AspectExcludeDimension?.Clear();
        }

        ResetParameters();
        try
        {
            // Fallback values are looked up by variable name throughout combination building;
            // without this the TryGetValue calls would fail on a null dictionary.
            if (variableFallBack == null)
            {
                variableFallBack = new Dictionary<string, XdmValue>();
            }

            #region раздел по подбору факта кандидата для каждого формульного правила
            try
            {
                DateTime startEvaluateFactVariables = DateTime.Now;
                this.EvaluateFactVariables(variableItems,
                    variableSequences);
                // Only evaluations slower than three seconds are logged, which keeps the log small
                // on ordinary inputs.
                if ((DateTime.Now - startEvaluateFactVariables).TotalSeconds > 3)
                {
                    FormulaProcessor.log.Info($"EvaluateFactVariables long {Id} done in {(DateTime.Now - startEvaluateFactVariables).ToString()} ms({startEvaluateFactVariables.ToString()} - {DateTime.Now.ToString()})");
                }
            }
            catch (Exception ex)
            {
                //если не смогли подобрать факт для любой из переменных, переходим в следующему формульному правилу
                GlobalContext.Properties["assertionId"] = Id + " (evaluation " + repeat.ToString() + ")";
                // Any failure while choosing candidates is logged with an "Exception" outcome,
                // counted as not satisfied, and ends this assertion; the finally block still
                // cleans up.
                GlobalContext.Properties["satisfied"] = "Exception";
                formulaProcessor.LogAssertionException(this, ex, "Assertion:" + Id + " message:" + ex.Message);
                formulaProcessor.assertionsNotSatisfied++;
                repeat++;
                return;
            }

            // Variables exist but none produced items or sequences, so there is nothing to combine
            // and the test is not evaluated at all.
            if (FactVariables.Count > 0 && variableItems.Count == 0 && variableSequences.Count == 0)
            {
                return;
            }
            #endregion
            #region раздел по формированию набора комбинаций кандидатов для проверки
            CheckIfTimeoutOrCancellationRequested();
            // One slot per fact variable, indexed by evaluation position; this index is the same
            // one used in variableAsItem, variableNamesAsItem and in every combination.
            this.solitaryFactVariable = new FactVariableCombinationData[FactVariables.Count];
            bool itemFound = false;
            string variableName = "";

            for (var i = 0; i < FactVariables.Count; i++)
            {
                variableName = "";
                // The name for position i comes from the item order first, then from the sequence
                // order; itemFound ends up true only for a sequence variable.
                if (variableItemsEvaluationOrders.ContainsKey(i))
                {
                    itemFound = false;
                    variableName = variableItemsEvaluationOrders[i];
                }
                else
                {
                    if (variableSequencesEvaluationOrders.ContainsKey(i))
                    {
                        itemFound = true;
                        variableName = variableSequencesEvaluationOrders[i];
                    }
                }

                solitaryFactVariable[i] = new FactVariableCombinationData
                {
                    Name = variableName
                };
                solitaryFactVariable[i].SetVariable(this.GetFactVariable(solitaryFactVariable[i].Name, this));
                // Each variable-dependent filter is linked to the earlier variable whose name
                // matches the filter's Variable. The search covers only positions before i, so a
                // filter may depend only on a variable evaluated earlier. Example: with order [a,
                // b], a filter of b naming a gets modelVariableIndex 0, while a filter of a naming
                // b finds nothing and the exception below is raised.
                for (var i1 = 0; i1 < solitaryFactVariable[i].variableDependentFilters.Count; i1++)
                {
                    solitaryFactVariable[i].variableDependentFilters[i1].modelVariableIndex = -1;
                    for (var i2 = 0; i2 < i; i2++)
                    {
                        if (solitaryFactVariable[i].variableDependentFilters[i1].Filter != null && solitaryFactVariable[i2].Name == solitaryFactVariable[i].variableDependentFilters[i1].Filter.Variable)
                        {
                            solitaryFactVariable[i].variableDependentFilters[i1].modelVariableIndex = i2;
                            break;
                        }

                    }

                    if (solitaryFactVariable[i].variableDependentFilters[i1].modelVariableIndex == -1)
                    {
                        // This throw is not inside an inner try block, so it leaves
                        // EvaluateAssertion after CleanDataStorage runs and reaches the caller.
                        throw new XbrlException($"Переменная \"{solitaryFactVariable[i].Name}\" зависит от переменной \"{solitaryFactVariable[i].variableDependentFilters[i1].Filter.Variable}\", но эта переменная ещё не подобрана!");
                    }
                }

                // For a sequence variable only the first fact of each sequence becomes a
                // candidate, so a variable with three sequences contributes three candidates.
                if (itemFound)
                {
                    //выбранные кандидаты для построения комбинаций это первые аргументы последовательности фактов
                    var factItems = new List<FactItem>();
                    foreach (var sequenceForVariable in variableSequences[variableName])
                    {
                        factItems.Add(sequenceForVariable[0]);
                    }

                    // variableAsItem and variableNamesAsItem grow in step with
                    // solitaryFactVariable, which keeps all three aligned by evaluation position.
                    variableAsItem.Add(factItems);
                }
                else
                {
                    //выбранные кандидаты для построения комбинаций это ноды в которые были конвертированы фактические значения
                    variableAsItem.Add(variableItems[variableName]);
                }

                variableNamesAsItem.Add(variableName);
            }

            VariableSet.log.Debug(variableAsItem.Count);
            #endregion
            try
            {
                #region раздел обработки комбинаций кандидатов
                string variablesList = "Переменные для подбора комбинаций: ";
                for (var z1 = 0; z1 < variableAsItem.Count; z1++)
                {
                    variablesList = $"{variablesList} {variableNamesAsItem[z1]}({variableAsItem[z1].Count}) ";
                }

                // Drops the trailing space left by the last "name(count) " entry.
                variablesList = variablesList.Remove(variablesList.Length - 1);
                FormulaProcessor.log.Info(variablesList);

                bool result = true;
                DateTime startCombination = DateTime.Now;
                //выполнение процедуры проверки формульного правила для каждой комбинации кандидатов
                HandledCombinations = new List<FactItem[]>();
                foreach (var factsCombination in this.GetCombinationsInt())
                {
                    if (!this.HandleCombinationNew(ref repeat, factsCombination.Facts.ToArray()))
                    {
                        result = false;
                        break;
                    }
                }

                FormulaProcessor.log.Info($"Перебор комбинаций завершен за {(DateTime.Now - startCombination).ToString()} мс ({startCombination.ToString()} - {DateTime.Now.ToString()})");
                if (!result)
                {
                    return;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors while building or checking combinations are logged but not rethrown, so
                // control continues to the no-variable check.
                formulaProcessor.LogAssertionException(this, ex, "\n\n\n Ошибка при проверке комбинаций:" + Id + "   " + this.test + ex.Message);
            }

            //вычисление проверки формульного правила без кандидатов
            if (FactVariables.Count == 0)
            {
                // With no fact variables, variableAsItem is empty and GetCombinationsInt returns
                // no combinations, so the test is evaluated exactly once here with an empty fact
                // array.
                this.HandleNewCombinationExpression(formulaProcessor, ref repeat, new FactItem[] { });
            }
        }
        finally
        {
            // Runs on every exit, including the early returns and the rethrow of the dependency
            // exception, so per-run state never outlives the call.
            CleanDataStorage();
        }
    }

    /// <summary>
    /// Decides whether fact may extend currentCombination, which holds the facts already chosen for
    /// the earlier variables. Each variable-dependent filter first gets its model fact from the
    /// linked earlier slot, then tests fact. A null or fallback model fails the check, as do a
    /// rejection and a FactVariableValueNotFound. After that, every other filter that depends on
    /// fact-variable values is tested against the whole combination.
    /// </summary>
    private bool CheckVariableDependentFilters(FactVariableCombinationData variable, FactItem fact, List<FactItem> currentCombination)
    {
        foreach (var variableDependentFilter in variable.variableDependentFilters)
        {
            var model = currentCombination[variableDependentFilter.modelVariableIndex];
            if (model != null && !model.IsFallback)
            {
                // The filter keeps the model fact as state, so it must be set immediately before
                // each CheckMatch call; otherwise the check would use the model from the previous
                // combination.
                variableDependentFilter.Filter.SetModelFact(currentCombination[variableDependentFilter.modelVariableIndex]);
                try
                {
                    if (!variableDependentFilter.Filter.CheckMatch(fact))
                    {
                        return false;
                    }
                }
                catch (FactVariableValueNotFound)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        var combination = currentCombination.ToArray();
        foreach (Filter filter in variable.Variable.Filters)
        {
            // Variable-dependent filters were already handled above, so this loop takes only the
            // remaining value-dependent filters.
            if (filter.DependOnFactVariableValue && filter as VariableDependentFilter == null)
            {
                try
                {
                    if (!filter.CheckMatch(this, fact, combination))
                    {
                        return false;
                    }
                }
                catch (FactVariableValueNotFound)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Builds the combinations level by level: cartesianProductItem[i] holds partial combinations
    /// covering variables 0..i, each extending a combination from level i-1 with one candidate of
    /// variable i. Without implicit filtering this is a cross product filtered by
    /// CheckVariableDependentFilters; with it, earlier facts are matched by aspects and missing
    /// ones are replaced by fallbacks. Example: two candidates for a and three for b with no
    /// filters give six combinations.
    /// </summary>
    public List<FactsCombination> GetCombinationsInt()
    {
        int count = variableAsItem.Count;
        // No variables means no combinations; EvaluateAssertion handles that case by evaluating
        // the test once.
        if (count == 0)
        {
            return new List<FactsCombination>();
        }

        //создаём список, который будет вмещать результат маршалинга
        List<List<List<FactItem>>> cartesianProductItem = new List<List<List<FactItem>>>(count);

        for (int i = 0; i < count; i++)
        {
            cartesianProductItem.Add(new List<List<FactItem>>());
        }

        // первый агрумент (в прямом порядке) в variableAsItem содержит список кандидатов для первой переменной
        var firstFacts = variableAsItem[0];
        var firstVariableCombinations = cartesianProductItem[0];
        // The first level is seeded without any filter check, because no earlier variable exists
        // for a filter to depend on.
        for (int j = 0; j < firstFacts.Count; j++) // для каждого кандидата первой переменной создаём комбинацию из одной этой переменной
        {
            List<FactItem> factsCombination = new List<FactItem> { firstFacts[j] };
            firstVariableCombinations.Add(factsCombination);
        }

        //добавляем один за другим кандидатов для переменной в прямом порядке на каждой итерации
        //неподобранные переменные мы проверяем как один факт с NIL значением
        for (int numOfCandidateList = 1; numOfCandidateList < count; numOfCandidateList++)
        {
            CheckIfTimeoutOrCancellationRequested();
            //список кандидатов текущей переменной
            List<FactItem> currentFacts = variableAsItem[numOfCandidateList];
            //список комбинаций предыдущей переменной
            List<List<FactItem>> lastCombinations = cartesianProductItem[numOfCandidateList - 1];
            if (lastCombinations == null)
            {
                break;
            }

            //список комбинаций текущей переменной
            List<List<FactItem>> combinationsOfOneVariable = cartesianProductItem[numOfCandidateList];
            //получаем переменную по имени
            var currentVar = solitaryFactVariable[numOfCandidateList].Variable;

            // For each earlier position g, the FactAspects of the fact at g in every previous
            // combination are mapped to the set of combination indices sharing them. The aspects
            // are computed by the checker for the pair (current variable, variable g), so the same
            // fact can be grouped differently for different pairs. Grouping depends on FactAspects
            // equality and hashing.
            if (ImplicitFiltering)
            {
                //в дополнения к обычным аргументам FactItem есть аргумент FactAspects, где сохранены данные по аспектам факта + неизвестные аспекты из фильтров правил
                //заполним этот аргумент и сгруппируем комбинации по этому аргументу
                //будем группировать дополнительно по переменной, т.к. разные переменные могут зависеть от фильтров разных переменных и FactAspects может быть одинаковым для комбинаций зависдщих от фильтра разных переменных
                // номер груп.переменной - данные по вычисленным аспектам(FactAspects) - номера комбинаций
                List<Dictionary<FactAspects, HashSet<int>>> aspectToCombinationsMaps = new List<Dictionary<FactAspects, HashSet<int>>>();
                for (int i = 0; i < numOfCandidateList; i++)
                {
                    aspectToCombinationsMaps.Add(new Dictionary<FactAspects, HashSet<int>>());
                }

                for (var numOfGroupedVariables = 0; numOfGroupedVariables < numOfCandidateList; numOfGroupedVariables++)
                {
                    FactVariable varsi = solitaryFactVariable[numOfGroupedVariables].Variable;
                    var aspectToCombinationsMap = aspectToCombinationsMaps[numOfGroupedVariables];// будем вычислять FactAspets для группируемых переменных у переменной которая добавляется на данной итерации
                    FactAspectsChecker currentChecker = this.GetFactAspectsChecker(currentVar, varsi);// для разных переменных по разным аспектам будем искать фильтры, влияющие на аспекты
                    for (int numOfCombination = 0; numOfCombination < lastCombinations.Count; numOfCombination++)//для каждого факта у группируемых переменных будем вычислять FactAspets по которым он будет сгруппирован
                    {
                        var aspects = currentChecker.GetFactAspects(lastCombinations[numOfCombination][numOfGroupedVariables]);
                        HashSet<int> list = null;
                        if (!aspectToCombinationsMap.TryGetValue(aspects, out list))
                        {
                            list = new HashSet<int>();
                            aspectToCombinationsMap.Add(aspects, list);
                        }
                        //для переменной в порядке группировки заполняем данные о том, что определённый FactAspet соответствует определённой комбинации
                        list.Add(numOfCombination);
                    }
                }

                //список номеров комбинаций, для переменной такого-то порядка которые обработаны, на основе группировки переменных по фильтрам влияющих на аспект
                //таких комбинаций может не быть. Например комбинации осачались после фильтрации не подошёдших по условию фильтров комбинаций
                HashSet<int> handledCombinationNumbers = new HashSet<int>();
                // For each new candidate, combNums[i] receives the indices of the previous
                // combinations whose fact at position i has the same aspects as the candidate, or
                // an empty set when none do.
                foreach (FactItem fact in currentFacts)//для каждого факта у переменной для которой итем обрабатываем проанализируем Aspects, чтобы выявить варианты комбинаций среди обьединённых оиомбинаций по аспекту
                {
                    CheckIfTimeoutOrCancellationRequested();
                    //список номеров групп для переменных по порядку группировки для факта переменной по порядку обработки
                    List<HashSet<int>> combNums = new List<HashSet<int>>();
                    HashSet<int> currComNums = new HashSet<int>();

                    for (int i = 0; i < numOfCandidateList; i++)
                    {
                        FactVariable varsi = solitaryFactVariable[i].Variable;
                        FactAspects aspects = this.GetFactAspectsChecker(currentVar, varsi).GetFactAspects(fact);
                        HashSet<int> curList;
                        if (aspectToCombinationsMaps[i].TryGetValue(aspects, out curList))
                        {
                            combNums.Add(curList);
                        }
                        else
                        {
                            combNums.Add(new HashSet<int>());
                        }
                    }

                    List<List<FactItem>> nextFactsCombinationsIntersectionNotfallback = new List<List<FactItem>>();
                    bool ok = false;
                    for (int j1 = 0; j1 < numOfCandidateList; j1++)
                    {
                        // Any combination index found in at least one group is rebuilt. Positions
                        // where it matched keep the old fact; positions where it did not are
                        // replaced by that variable's fallback, and if no fallback exists the
                        // combination is dropped. addNotFallBack requires at least one real fact
                        // to remain, and isAdd records that a real fact was swapped for a
                        // fallback.
                        foreach (var comb in combNums[j1])
                        {
                            //если ещё не обрабатывали эту комбинацию, то начинаем её обработку (в дальнейшем мы пометим её как обработанную)
                            if (!currComNums.Contains(comb))
                            {
                                CheckIfTimeoutOrCancellationRequested();
                                List<FactItem> innerCombination = new List<FactItem>();
                                bool add = true;
                                bool addNotFallBack = false;
                                bool isAdd = false;
                                //соберём факты для текущей комбинации
                                for (var index = 0; index < numOfCandidateList; index++)
                                {
                                    if (combNums[index].Contains(comb))
                                    {
                                        // Example: previous [a1, b1] and new fact c1 match a1 but
                                        // not b1; if b has fallback fb, this builds [a1, fb, c1]
                                        // and stages it, because a real fact was swapped out.
                                        FactItem element = lastCombinations[comb][index];
                                        addNotFallBack = addNotFallBack || !element.IsFallback;
                                        innerCombination.Add(element);
                                    }
                                    else
                                    {
                                        if (this.solitaryFactVariable[index].Variable != null)
                                        {
                                            XdmValue fallBack;
                                            //если нет такого факта в старой комбинации, но есть fallback значение то будем использовать его
                                            if (variableFallBack.TryGetValue(this.solitaryFactVariable[index].Name,
                                                    out fallBack))
                                            {
                                                innerCombination.Add(new FactItem(fallBack));
                                                isAdd = isAdd || !lastCombinations[comb][index].IsFallback;
                                            }
                                            else
                                            {
                                                add = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if ((addNotFallBack) & add &&
                                    this.CheckVariableDependentFilters(solitaryFactVariable[numOfCandidateList], fact,
                                            innerCombination))
                                {
                                    innerCombination.Add(fact);

                                    List<FactItem> combinationCoppy = new List<FactItem>(innerCombination);
                                    // Exact matches are added at once and set ok; combinations
                                    // that needed a fallback swap are staged and used only when no
                                    // exact match was added for this fact.
                                    if (!isAdd)
                                    {
                                        combinationsOfOneVariable.Add(combinationCoppy);
                                        ok = true;
                                    }
                                    else
                                    {
                                        nextFactsCombinationsIntersectionNotfallback.Add(combinationCoppy);
                                    }

                                    // An index is marked handled only when the extension was
                                    // accepted, and handled indices are the ones that do not later
                                    // receive this variable's fallback.
                                    currComNums.Add(comb);
                                }
                            }
                        }
                    }

                    handledCombinationNumbers.UnionWith(currComNums);
                    if (!ok && nextFactsCombinationsIntersectionNotfallback.Count != 0)
                    {
                        //если не было добавлений неизвестных, но есть комбинации для неизвестных
                        foreach (var coll in nextFactsCombinationsIntersectionNotfallback)
                        {
                            // A staged combination is skipped when an existing one has the same
                            // facts at every non-fallback position.
                            if (!CheckIfSimilarCombinationExisis(numOfCandidateList, coll, combinationsOfOneVariable))
                            {
                                combinationsOfOneVariable.Add(coll);
                            }
                        }
                    }

                    // The candidate matched no earlier combination, so it is paired with the
                    // fallbacks of all earlier variables; if any of them lacks a fallback, nothing
                    // is added. A variable-dependent filter never passes here, because its model
                    // would be a fallback.
                    if (currComNums.Count == 0)
                    {
                        bool add = true;
                        List<FactItem> innerCombination = new List<FactItem>();
                        for (var index = 0; index < numOfCandidateList; index++)
                        {
                            if (this.solitaryFactVariable[index].Variable != null)
                            {
                                XdmValue fallBack;
                                //если нет такого факта в старой комбинации, но есть fallback значение то будем использовать его
                                if (variableFallBack.TryGetValue(this.solitaryFactVariable[index].Name,
                                        out fallBack))
                                {
                                    innerCombination.Add(new FactItem(fallBack));
                                }
                                else
                                {
                                    add = false;
                                    break;
                                }
                            }
                        }

                        if (add &&
                            this.CheckVariableDependentFilters(solitaryFactVariable[numOfCandidateList], fact,
                                    innerCombination))
                        {
                            innerCombination.Add(fact);
                            combinationsOfOneVariable.Add(innerCombination);
                        }
                    }
                }

                //что происходит с фактом который был обработан для переменной
                /*
                Есть два случая.
                1. Для переменной нет фейкового факта fallback
                В этом случае комбинации для текущей переменной будут только та в которой переменная имеет РЕАЛЬНОЕ значение
                2. Для переменной есть фейковый факт fallback
                То для переменной будут комбинации:
                - В которых присутствует переменная с РЕАЛЬНЫМ сзначением
                - В которых переменная присутствует с fallback значением
                */
                if (currentVar != null && this.variableFallBack.TryGetValue(solitaryFactVariable[numOfCandidateList].Name, out var defaultFallBack))
                {
                    var fallBackFact = new FactItem(defaultFallBack);
                    // по каждой не обработанной комбинации переменной для которой итем обрабатываем соберём новую комбинацию с fallback значением
                    for (int k = 0; k < lastCombinations.Count; k++)
                    {
                        if (!handledCombinationNumbers.Contains(k))
                        {
                            List<FactItem> coll = new List<FactItem>(lastCombinations[k]);
                            coll.Add(fallBackFact);
                            combinationsOfOneVariable.Add(coll);
                        }
                    }
                }
            }
            else
            {
                //если пользователь не выбрал расставление неявных фильтров, то для комбинации будут браться аргументы из всех переменных
                foreach (List<FactItem> lastCombinationList in lastCombinations)
                {
                    CheckIfTimeoutOrCancellationRequested();
                    foreach (FactItem curentItem in currentFacts) //выбираем каждый текущий элемент
                    {
                        if (this.CheckVariableDependentFilters(solitaryFactVariable[numOfCandidateList], curentItem, lastCombinationList))
                        {
                            var tmp = new List<FactItem>(lastCombinationList);
                            tmp.Add(curentItem);
                            combinationsOfOneVariable.Add(tmp);
                        }
                    }
                }
            }
        }

        List<FactsCombination> res = new List<FactsCombination>();
        // Combinations made only of fallbacks are dropped, because there is no real fact to test;
        // for example, [fbA, fbB] is never evaluated.
        foreach (var list in cartesianProductItem[count - 1])
        {
            //если все вычисленные кандидаты неизвестные, то не будем добавлять комбинацию для проверки ("тестирования")
            if (list.Any(p => !p.IsFallback))
            {
                var builder = FactsCombination.Builder;
                for (var i = 0; i < list.Count; i++)
                {
                    builder.AddFact(list[i]);
                }

                res.Add(builder.Build());
            }
        }

        // Sorted largest first by FactsCombination's default comparison before the handler sees
        // them.
        return res.OrderByDescending(p => p).ToList();
    }

    /// <summary>
    /// Starts the position-by-position comparison at the first variable; numOfVariables is the last
    /// position to compare, inclusive.
    /// </summary>
    public bool CheckIfSimilarCombinationExisis(int numOfVariables, List<FactItem> currentCombination, List<List<FactItem>> handledCombinations)
    {
        return this.CheckIfSimilarCombinationExisis(0, numOfVariables, currentCombination, handledCombinations);
    }

    /// <summary>
    /// At each position, a fallback in currentCombination matches any handled combination;
    /// otherwise only those whose fact there is == to it remain. Recursion continues while
    /// numOfVariable &lt; numOfVariables. Example: numOfVariables 2 and [a1, fb, c1] find a match
    /// when some handled combination is [a1, x, c1].
    /// </summary>
    private bool CheckIfSimilarCombinationExisis(int numOfVariable, int numOfVariables, List<FactItem> currentCombination, List<List<FactItem>> handledCombinations)
    {
        if (handledCombinations.Count == 0)
        {
            return false;
        }

        List<List<FactItem>> handledCombinationsParts = null;
        if (currentCombination[numOfVariable].IsFallback)
        {
            handledCombinationsParts = handledCombinations;
        }
        else
        {
            handledCombinationsParts = handledCombinations.Where(h => h[numOfVariable] == currentCombination[numOfVariable]).ToList();
        }

        if (numOfVariable < numOfVariables)
        {
            return CheckIfSimilarCombinationExisis(numOfVariable + 1, numOfVariables, currentCombination, handledCombinationsParts);
        }
        else
        {
            return handledCombinationsParts.Count != 0;
        }
    }

    private void CleanDataStorage()
    {
        // Releases everything built for this run. Afterwards solitaryFactVariable is null, so the
        // combination builders cannot run again until EvaluateAssertion rebuilds that state.
        variableItems.Clear();
        variableAsSequenceEntries.Clear();
        variableItemsEvaluationOrders.Clear();
        variableSequencesEvaluationOrders.Clear();
        variableSequences.Clear();
        variableAsItem.Clear();
        variableNamesAsItem.Clear();
        handledCombinationsDict.Clear();
        variableFactsCheckers.Clear();
        dependencyGraph = null;
        gVCurrentEvaluationList.Clear();
        if (HandledCombinations != null)
        {
            HandledCombinations.Clear();
        }
        this.solitaryFactVariable = null;
        this.selector = null;
        AspectMatcher?.Clear();
        factXdmArrayToOriginalSequenceFacts?.Clear();
    }

    /// <summary>
    /// Returns a new array of length kol, filled with -2 ("no fact chosen for this variable") when
    /// cur is null, or copied from the first kol entries of cur, which must be at least that long.
    /// </summary>
    private int[] CopyCombination(int kol, int[] cur = null)
    {
        int[] a = new int[kol];
        if (cur == null)
        {
            for (int i = 0; i < kol; i++)
            {
                a[i] = -2;
            }
        }
        else
        {
            for (int i = 0; i < kol; i++)
            {
                a[i] = cur[i];
            }
        }

        return a;
    }
    /// <summary>
    /// Gets the bucket for key, creating and registering an empty one the first time, so callers
    /// can add to it directly.
    /// </summary>
    private HashSet<int[]> GetHandledCombinations(int key)
    {
        HashSet<int[]> res = null;
        if (!handledCombinationsDict.TryGetValue(key, out res))
        {
            res = new HashSet<int[]>();
            handledCombinationsDict.Add(key, res);
        }

        return res;
    }

    /// <summary>
    /// Tests currentCombination against handledCombinationsDict and, when no similar combination
    /// exists, records it there in one step. It is filed in the bucket of its value at position
    /// numOfVariables (unless that value is -2) and always in bucket -2. This method is the only
    /// writer of handledCombinationsDict, so a non-empty dictionary always has bucket -2.
    /// </summary>
    private bool CheckIfSimilarCombinationExisis3(int numOfVariables, int[] currentCombination, HashSet<int[]> handledCombinations)
    {
        bool result = CheckIfSimilarCombinationExisis41(numOfVariables, currentCombination, handledCombinationsDict);
        if (!result)
        {
            int key = currentCombination[numOfVariables];
            if (key != -2)
            {
                GetHandledCombinations(key).Add(currentCombination);
            }

            GetHandledCombinations(-2).Add(currentCombination);
        }

        return result;
    }

    /// <summary>
    /// Returns true only when currentCombination contains a -2 and some array in the bucket for its
    /// key agrees with it at every position 0..numOfVariables, with -2 matching anything but only
    /// on the current side. An empty dictionary, a missing bucket, no -2 at all, or the same array
    /// reference already present all give false.
    /// </summary>
    private bool CheckIfSimilarCombinationExisis41(int numOfVariables, int[] currentCombination, Dictionary<int, HashSet<int[]>> handledCombinations)
    {
        var key = currentCombination[numOfVariables];
        if (handledCombinations.Count == 0)
        {
            return false;
        }
        else
        {
            if (key != -2 && !handledCombinations.ContainsKey(key))
            {
                return false;
            }
        }

        if (!currentCombination.Any(p => p == -2))
        {
            return false;
        }

        var hc = handledCombinations[key];
        if (hc.Contains(currentCombination))
        {
            return false;
        }

        bool add = false;
        foreach (var combination in hc)
        {
            add = false;
            // Example: numOfVariables 2, current [0, -2, 1] and stored [0, 3, 1] match at 0, 1
            // (wildcard) and 2, giving true; the reverse, with current [0, 3, 1], returns false
            // earlier because it has no -2.
            for (var i = 0; i <= numOfVariables; i++)
            {
                bool change = false;
                if (currentCombination[i] == -2 || combination[i] == currentCombination[i])
                {
                    change = true;
                    add = add | change;
                }
                else
                {
                    add = false;
                }

                if (!add)
                {
                    break;
                }
            }

            if (add)
            {
                break;
            }
        }

        return add;
    }

    /// <summary>
    /// Tests whether candidate valIndex of variable varIndex may extend an index combination.
    /// rejectWholeCombination tells the caller that no candidate of this variable can fit, for
    /// example when a dependent filter's model slot is -2. foundNewCombination with true means only
    /// some earlier positions matched by aspect, and newCombination holds those positions plus the
    /// candidate.
    /// </summary>
    private bool CheckFact3(int varIndex, int valIndex, int[] currentCombination, out bool rejectWholeCombination, out bool foundNewCombination, out int[] newCombination)
    {
        rejectWholeCombination = false;

        foundNewCombination = false;
        newCombination = CopyCombination(variableAsItem.Count);

        foreach (var variableDependentFilter in solitaryFactVariable[varIndex].variableDependentFilters)
        {
            if (currentCombination[variableDependentFilter.modelVariableIndex] != -2)
            {
                variableDependentFilter.Filter.SetModelFact(variableAsItem[variableDependentFilter.modelVariableIndex][currentCombination[variableDependentFilter.modelVariableIndex]]);
                try
                {
                    if (!variableDependentFilter.Filter.CheckMatch(variableAsItem[varIndex][valIndex]))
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

        foreach (Filter filter in solitaryFactVariable[varIndex].Variable.Filters)
        {
            if (filter.DependOnFactVariableValue && filter as VariableDependentFilter == null)
            {
                // Earlier positions at -2 stay null in this array, so value-dependent filters see
                // no fact for variables that have none chosen.
                FactItem[] combination = new FactItem[varIndex];
                for (var b = 0; b < varIndex; b++)
                {
                    if (currentCombination[b] != -2)
                    {
                        combination[b] = variableAsItem[b][currentCombination[b]];
                    }
                }

                try
                {
                    if (!filter.CheckMatch(this, variableAsItem[varIndex][valIndex], combination))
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

        // Each chosen earlier fact must match the candidate on aspects not covered by filters. A
        // mismatch on a variable without a fallback rejects the candidate; with a fallback, that
        // position stays -2 in newCombination and foundFallBackValue records the mismatch.
        if (ImplicitFiltering)
        {
            bool foundFallBackValue = true;
            for (int i = 0; i < varIndex; i++)
            {
                if (currentCombination[i] != -2)
                {
                    if (!this.GetFactAspectsChecker(solitaryFactVariable[varIndex].Variable, solitaryFactVariable[i].Variable)
                            .MatchUncoveredAspect(variableAsItem[varIndex][valIndex],
                                variableAsItem[i][currentCombination[i]]))
                    {
                        if (!variableFallBack.TryGetValue(variableNamesAsItem[i], out var fallBack))
                        {
                            return false;
                        }

                        foundFallBackValue = false;
                        continue;
                    }
                    else
                    {
                        newCombination[i] = currentCombination[i];
                    }
                }
            }

            if (!foundFallBackValue)
            {
                // Example: current [2, 0, -2], varIndex 2, valIndex 5; position 0 matches,
                // position 1 does not and has a fallback, which gives newCombination [2, -2, 5].
                // With no matching position at all, the candidate is rejected.
                if (newCombination.Any(p => p != -2))
                {
                    //нужно продолжить комбинации с найденными состыковками в фактах до выполнения основного условия

                    //сохраним номер нового комбинирования для того чтобы продолжать комбинации дальше
                    newCombination[varIndex] = valIndex;

                    //ставим флаг что нужно сохранить найденную комбинацию для продолжения подбора
                    foundNewCombination = true;
                    return true;
                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Index-based counterpart of GetCombinationsInt: result[i] holds arrays of candidate indices
    /// for variables 0..i, with -2 where fallback is used. cartesianProductItem must have a slot
    /// per variable; it is overwritten for each final combination and read back as a list of
    /// FactItems.
    /// </summary>
    private List<List<FactItem>> OrganizeCycle3(ref int k, FactItemForCombination[] cartesianProductItem)
    {
        //Результат - множество комбинаций между переменными(не включает еще не обработанные комбинации для не подобранных переменных)
        List<List<FactItem>> res = new List<List<FactItem>>();

        handledCombinationsDict.Clear();
        if (variableAsItem.Count < 1)
        {
            return new List<List<FactItem>>();
        }

        for (int index = 0; index < variableAsItem.Count; index++)
        {
            // A variable with no candidates and no fallback can never take part, so no combination
            // can be formed at all.
            if (variableAsItem[index].Count == 0 && !variableFallBack.TryGetValue(variableNamesAsItem[index], out var fallBackValue))
            {
                //для любой переменной количество фактов можно равен нулю, тогда эта переменная не имеет fallback значения, то такая переменная не может
                //быть проверена
                return new List<List<FactItem>>();
            }
        }

        //хранилище комбинаций, по индексу можно получать последний использованный факт переменной(по порядку). -2 используется как "маркер", что факт не используется
        HashSet<int[]>[] result = new HashSet<int[]>[variableAsItem.Count];

        // проверка первого значения(первого аргумента в прямом порядке) в комбинациях(для первой переменной)
        var variableAsItem1 = variableAsItem[0];
        if (result[0] == null)
        {
            result[0] = new HashSet<int[]>();
        }

        // Level 0 gets one array per real candidate of the first variable plus an all -2 array,
        // which lets later variables start combinations without it; that array survives the final
        // assembly only if the first variable has a fallback.
        for (int i1 = 0; i1 < variableAsItem1.Count; i1++)
        {
            if (!variableAsItem1[i1].IsFallback)
            {
                int[] coll = CopyCombination(variableAsItem.Count);
                coll[0] = i1;
                result[0].Add(coll);
            }
        }

        result[0].Add(CopyCombination(variableAsItem.Count));

        //формирование комбинаций аргументов начиная со второй переменной, на основе уже вычисленных комбинаций
        for (int i2 = 1; i2 < variableAsItem.Count; i2++)
        {
            // Bucket contents are compared only within one level, so the dictionary is emptied
            // before each variable is added.
            handledCombinationsDict.Clear();
            CheckIfTimeoutOrCancellationRequested();
            FormulaProcessor.log.Debug($"Поиск комбинаций для значений переменной {variableNamesAsItem[i2]}");

            var combinationsOfVars = result[i2 - 1];
            if (combinationsOfVars == null)
            {
                break;
            }

            List<int[]> nextFactsCombinationsIntersectionNotfallback = new List<int[]>();
            foreach (int[] combination in combinationsOfVars)
            {
                bool ok = false;
                for (int variableIndex = 0; variableIndex < variableAsItem[i2].Count; variableIndex++)
                {
                    CheckIfTimeoutOrCancellationRequested();
                    bool rejectWholeCombination = false;
                    bool foundNewCombination = false;
                    int[] newCombination = null;
                    if (this.CheckFact3(i2, variableIndex, combination, out rejectWholeCombination, out foundNewCombination, out newCombination))
                    {
                        int[] newComb = null;
                        // Partial aspect matches are staged only at the last level; at earlier
                        // levels newComb stays null and such a candidate adds nothing.
                        if (foundNewCombination && i2 == variableAsItem.Count - 1)
                        {
                            nextFactsCombinationsIntersectionNotfallback.Add(newCombination);
                        }
                        else if (!foundNewCombination)
                        {
                            newComb = CopyCombination(variableAsItem.Count, combination);
                            newComb[i2] = variableIndex;
                        }

                        //сохранить полученную комбинацию для дальнейшей ее обработки
                        if (result[i2] == null)
                        {
                            result[i2] = new HashSet<int[]>();
                        }

                        if (newComb != null && !CheckIfSimilarCombinationExisis3(i2, newComb, result[i2]))
                        {
                            result[i2].Add(newComb);
                            ok = true;
                        }
                    }
                    else
                    {
                        // A rejection that applies to every candidate ends the search for this
                        // combination early.
                        if (rejectWholeCombination)
                        {
                            break;
                        }
                    }
                }

                if (result[i2] == null)
                {
                    result[i2] = new HashSet<int[]>();
                }

                // When no candidate extended this combination and the variable has a fallback, the
                // combination moves forward unchanged, with -2 meaning fallback at this position.
                if (!ok && variableFallBack.TryGetValue(variableNamesAsItem[i2], out var fallback) && !combination.Equals(null) && !CheckIfSimilarCombinationExisis3(i2, combination, result[i2]))
                {
                    result[i2].Add(combination);
                }
            }

            if (nextFactsCombinationsIntersectionNotfallback.Any())
            {
                foreach (var coll in nextFactsCombinationsIntersectionNotfallback)
                {
                    if (!CheckIfSimilarCombinationExisis3(i2, coll, result[i2]))
                    {
                        result[i2].Add(coll);
                    }
                }
            }

            // Every non-last level with a fallback also adds an all -2 array, so later variables
            // can still start new combinations from scratch.
            if (i2 != variableAsItem.Count - 1)
            {
                if (variableFallBack.TryGetValue(variableNamesAsItem[i2], out var fallback))
                {
                    var newComb = CopyCombination(variableAsItem.Count);
                    result[i2].Add(newComb);
                }
            }

            FormulaProcessor.log.Debug($"Найдены {result[i2]?.Count ?? 0} комбинаций после обработки переменной {variableNamesAsItem[i2]}");
        }

        // Each final index array is turned into facts: -2 becomes a FactItem built from the
        // variable's fallback, and a -2 without a fallback drops the array. res3 requires at least
        // one real fact, so all-fallback arrays are dropped too. Example: [-2, 1] with fallback fA
        // gives [fA, variableAsItem[1][1]].
        var resFacts = result[variableAsItem.Count - 1];
        if ((resFacts != null) && resFacts.Any())
        {
            foreach (int[] resFact in resFacts)
            {
                //формирование финального списка комбинаций из оставшихся после обработки всех переменных
                CheckIfTimeoutOrCancellationRequested();
                bool f1 = true;
                bool res3 = false;
                //сбор комбинации. -2 обозначет отсутствие факта для данной переменной, в этом случае в комбинацию подставляется fallback вместо факта
                for (int j1 = 0; j1 < variableAsItem.Count; j1++)
                {
                    if (resFact[j1] == -2)
                    {
                        if (variableFallBack.TryGetValue(variableNamesAsItem[j1], out var fallback))
                        {
                            cartesianProductItem[j1] = new FactItemForCombination(new FactItem(fallback), j1 > 0 ? cartesianProductItem[j1 - 1] : null, j1, 0);
                            continue;
                        }
                        else
                        {
                            f1 = false;
                            break;
                        }
                    }

                    res3 = true;
                    cartesianProductItem[j1] = new FactItemForCombination(variableAsItem[j1][resFact[j1]], j1 > 0 ? cartesianProductItem[j1 - 1] : null, j1, 0);
                }

                if (f1 && res3)
                {
                    res.Add(cartesianProductItem.Select(f => f.FactItem).ToList());
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Same filtering as CheckIfSimilarCombinationExisis, but on arrays. Here numOfVariables is a
    /// count, so positions 0..numOfVariables-1 are compared, and a fallback in usedFact matches any
    /// handled entry.
    /// </summary>
    private bool CheckIfSimilarCombinationHandled(FactItem[] usedFact, int numOfVariable, List<FactItem[]> handledCombinations, int numOfVariables)
    {
        if (handledCombinations.Count == 0)
        {
            return false;
        }

        List<FactItem[]> handledCombinationsParts = null;
        if (usedFact[numOfVariable].IsFallback)
        {
            handledCombinationsParts = handledCombinations;
        }
        else
        {
            handledCombinationsParts = handledCombinations.Where(h => h[numOfVariable] == usedFact[numOfVariable]).ToList();
        }

        if (numOfVariable < numOfVariables - 1)
        {
            return CheckIfSimilarCombinationHandled(usedFact, numOfVariable + 1, handledCombinationsParts, numOfVariables);
        }
        else
        {
            return handledCombinationsParts.Count != 0;
        }
    }

    /// <summary>
    /// Delegates to the base handler with the processor stored by EvaluateAssertion; k is the
    /// evaluation counter, and a false result stops the combination loop.
    /// </summary>
    private bool HandleCombinationNew(ref int k, FactItem[] usedFacts)
    {
        return this.HandleNewCombinationExpression(formulaProcessor, ref k, usedFacts);
    }
}
