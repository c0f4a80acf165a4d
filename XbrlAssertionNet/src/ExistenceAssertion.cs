/*
 * Checks an existence assertion. It binds the assertion's fact variables against an instance
 * document and counts the facts bound to each variable. It then evaluates the assertion's test
 * once per variable, with that count as the context item, and sends one result to the consumer.
 * EvaluateAssertion locks on the assertion object, so calls on the same object run one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using log4net;
using Saxon.Api;
using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Log;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.XML.xbrl_org_2008_variable;
using XPath2ExpressionNet;

namespace XbrlAssertionNet;

/// <summary>
/// Утверждения существования
/// </summary>
public class ExistenceAssertion : VariableSetAssertion {
    /// <summary>
    /// Shared by every instance; used for timing and variable-count messages at debug and info
    /// level, and for failure messages at error level.
    /// </summary>
    public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Fixed at construction; it is never null or empty after the constructor.
    /// </summary>
    private readonly string test;

    public ExistenceAssertion(ITaxonomyXBRL taxonomy, Resource resource, Link link, FormulaProcessor formulaProcessor, IParentChild parent) : base(taxonomy, resource, link, formulaProcessor, parent) {
        // Only an existenceAssertion element is accepted; any other resource element throws
        // ArgumentException.
        if (resource.ElementObject is XbrlTaxonomyNet.XML.xbrl_org_2008_existence_assertion.existenceAssertion existenceAssertion) {
            if (string.IsNullOrEmpty(existenceAssertion.test)) {
                test = ". gt 0"; // Значение по умолчанию. см. п. существования
            } else {
                test = existenceAssertion.test;
            }
        } else {
            throw new ArgumentException();
        }
    }

    public string Test => test;

    /// <summary>
    /// Проверка утверждения
    /// </summary>
    /// <param name="xpath2ExpressionEvaluator"></param>
    /// <param name="instanceDocument"></param>
    /// <param name="formulaProcessor"></param>
    /// <param name="resultConsumer"></param>
    [MethodImpl(MethodImplOptions.Synchronized)] // Берем синхронизацию на уровне объекта, а не класса
    public override void EvaluateAssertion(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, InstanceDocument instanceDocument,
        FormulaProcessor formulaProcessor, Action<AssertionEvaluationResult> resultConsumer) {
        DateTime dateTime = DateTime.Now;
        try {
            // Runs the base-class step first, before any variables are bound for this evaluation.
            base.EvaluateAssertion(xpath2ExpressionEvaluator, instanceDocument, formulaProcessor, resultConsumer);
            var variableItems4Evaluate = new Dictionary<XmlQualifiedName, List<IFactItem>>();
            var expressionUtils = new VariableSetExpressionUtils();
            try {
                var dateTime1 = DateTime.Now;
                // VariableItems and VariableSequences are read only after this binding step. A
                // failure here is logged with the assertion id and rethrown unchanged.
                EvaluateFactVariables(xpath2ExpressionEvaluator, instanceDocument);
                var dateTime2 = DateTime.Now;
                log.Debug($"Подбор переменных завершен за {(dateTime2 - dateTime1).TotalMilliseconds} мсек ({dateTime1} - {dateTime2})");
            } catch (Exception) {
                log.Error($"Ошибка при подборе переменных existenceAssertion.id = {Id}");
                throw;
            }

            var builderVars = new StringBuilder("Переменные для подбора комбинаций:");
            foreach (var pair in VariableItems) {
                builderVars.Append($" {pair.Key.Name} ({pair.Value.Count})");
            }

            foreach (var pair in VariableSequences) {
                builderVars.Append($" {pair.Key.Name} ({pair.Value.Count})");
            }

            log.Info(builderVars.ToString());

            // Stays null until the test has been evaluated at least once.
            bool? resultExists = null;
            var emptyVar = true; // если ни у одной переменной нет значений, утверждение считается невыполненным
            foreach (var variable in Variables) {
                if (variable is FactVariable factVariable) {
                    // For a variable bound as a sequence, only the first fact of each bound
                    // sequence is kept. The count tested below is therefore the number of
                    // sequences, not the number of facts.
                    if (factVariable.IsBindAsSequence == true) {
                        if (VariableSequences.TryGetValue(variable.Name, out var values)) {
                            variableItems4Evaluate.Add(variable.Name, values.Select(f => f[0]).ToList()); // Тут только первый элемент сиквенса. Список из списков, уплощаем до просто списка
                            if (variableItems4Evaluate[variable.Name].Count > 0) {
                                emptyVar = false;
                            }
                        }
                    } else {
                        if (VariableItems.TryGetValue(variable.Name, out var values)) {
                            // Это список, копируем как есть
                            variableItems4Evaluate.Add(variable.Name, new List<IFactItem>(values));
                            if (variableItems4Evaluate[variable.Name].Count > 0) {
                                emptyVar = false;
                            }
                        }
                    }
                }
            }

            // No fact variable has any bound value, so the result is reported as unsatisfied
            // without evaluating the test.
            if (emptyVar == true) {
                resultConsumer(expressionUtils.BuildMessage4Expression(false, xpath2ExpressionEvaluator, Taxonomy, instanceDocument, this, test, new List<IExpressionVariable>()));
                return;
            }


            // Проверяем выражение для каждой переменной. Если все переменные проходят, то утверждение справедливо.
            // Если хотя бы одна не прошла, то было ошибочное значение.
            foreach (var variable in Variables) {
                // A variable that is not a fact variable never has an entry here, so it is tested
                // with a count of zero.
                var items = variableItems4Evaluate.GetValueOrDefault(variable.Name) ?? new List<IFactItem>();
                if (items.Count == 0) {
                    // A fact variable with no bound facts but a non-empty fallback counts as one
                    // item.
                    if (variable is FactVariable factVariable && String.IsNullOrEmpty(factVariable.FallbackValue) == false) {
                        items.Add(new FallbackValue(xpath2ExpressionEvaluator.ExpressionFactory, xpath2ExpressionEvaluator.ExpressionContextFactory, instanceDocument.XdmNode, factVariable.FallbackValue));
                    }
                }

                // The test gets no variables; its context item is the count. With the default ".
                // gt 0", counts of 3, 3 give true, while counts of 3, 0 give false on the second
                // variable.
                resultExists = xpath2ExpressionEvaluator.EvaluateBooleanExpression(Test, new List<IExpressionVariable>(), new XdmAtomicValue(items.Count));
                // Stops at the first variable whose count fails the test, so that false becomes
                // the reported result.
                if (resultExists.Value == false) {
                    break;
                }
            }

            if (resultExists != null) {
                // resultExists может быть null, то есть результата нет. 
                resultConsumer(expressionUtils.BuildMessage4Expression(resultExists.Value, xpath2ExpressionEvaluator, Taxonomy, instanceDocument, this, test, new List<IExpressionVariable>()));
            }
        } catch (XbrAssertionTimeoutException) {
            throw;
        } catch (XbrAssertionUserCanceledException) {
            throw;
        } catch (Exception) {
            log.Error($"Ошибка при проверке existenceAssertion.id = {Id}, ({Test})");
            throw;
        }
    }
}
