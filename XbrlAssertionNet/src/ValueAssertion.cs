/*
 * Evaluates an XBRL value assertion: the constructor takes the test expression from the
 * valueAssertion element, and EvaluateAssertion binds the fact variables, gathers candidate facts
 * per variable name, enumerates variable combinations and passes each one with the test to
 * VariableSetExpressionUtils, which reports through resultConsumer. The inherited VariableItems,
 * VariableSequences and FactVariables are read only after EvaluateFactVariables has run. Timeout
 * and user-cancel exceptions pass straight through. Every other failure is logged with the
 * assertion id and test before it is rethrown.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Utilities;
using XbrlAssertionNet.Log;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Exceptions;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet
{
    /// <summary> Модель элемента &lt;valueAssertion&gt;
    /// 
    /// https://specifications.xbrl.org/work-product-index-formula-value-assertion.html </summary>
    public class ValueAssertion : VariableSetAssertion
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

        private readonly string test;

        public ValueAssertion(ITaxonomyXBRL taxonomy, Resource resource, Link link, FormulaProcessor formulaProcessor,
            IParentChild parent) : base(taxonomy, resource, link, formulaProcessor, parent)
        {
            // Only a resource whose element object is a valueAssertion is accepted; any other
            // resource throws an ArgumentException with no message.
            if (resource.ElementObject is XbrlTaxonomyNet.XML.xbrl_org_2008_value_assertion.valueAssertion valueAssertion)
            {
                // A missing or empty test attribute falls back to ".", the XPath context-item
                // expression, so Test is never null or empty.
                if (string.IsNullOrEmpty(valueAssertion.test))
                {
                    test = ".";
                }
                else
                {
                    test = valueAssertion.test;
                }
                return ;
            }

            throw new ArgumentException();
        }

        /// <summary> Формула </summary>
        public string Test
        {
            get => test;
        }


        /// <summary>
        /// Synchronized locks on the instance, so concurrent calls on one assertion run one at a
        /// time while they refill and read the same inherited variable collections.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void EvaluateAssertion(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, InstanceDocument instanceDocument, FormulaProcessor formulaProcessor, 
            Action<AssertionEvaluationResult> resultConsumer)
        {
            try
            {
                base.EvaluateAssertion(xpath2ExpressionEvaluator, instanceDocument, formulaProcessor, resultConsumer);
                // Maps each fact variable name to its candidate facts, and it is the input to both
                // enumeration paths below.
                Dictionary<System.Xml.XmlQualifiedName, IList<IFactItem>> variableCombination = new Dictionary<System.Xml.XmlQualifiedName, IList<IFactItem>>();
                var vex = new VariableSetExpressionUtils();
          
                try
                {
                    DateTime start = DateTime.Now;
                    // Must run before the checks and loops below, which read the VariableItems and
                    // VariableSequences it fills.
                    EvaluateFactVariables(xpath2ExpressionEvaluator, instanceDocument);
                    DateTime end = DateTime.Now;
                    log.Debug($"Подбор переменных завершен за {(end - start).TotalSeconds} сек ({start} - {end})");
                }
                catch (Exception)
                {
                    log.Error($"Ошибка при подборе переменных valueAssertion.id = {Id}, ({Test})");
                    throw;
                }

                // Fact variables exist but none bound anything, for example a single variable
                // whose filters match no fact, so nothing is evaluated and resultConsumer is never
                // called.
                if (FactVariables.Any()
                    && !VariableItems.Any()
                    && !VariableSequences.Any())
                {
                    return;
                }

                bool extensionVarIsNotDefined = false;
                // General variables are skipped here; only fact variables add entries or can set
                // the flag.
                foreach (Variable variable in Variables)
                {
                    if (variable is FactVariable factVariable)
                    {
                        if (factVariable.IsBindAsSequence)
                        {
                            IList<IList<IFactItem>>? factsList;
                            if (VariableSequences.TryGetValue(variable.Name,
                                    out factsList))
                            {
                                // списки из одного элемента
                                variableCombination.Add(variable.Name, factsList.Select(f => f[0]).ToList());
                            }
                        }
                        else
                        {
                            IList<IFactItem>? factsList;
                            if (VariableItems.TryGetValue(variable.Name,
                                    out factsList))
                            {
                                variableCombination.Add(variable.Name, factsList);
                            }
                        }

                        // A fact variable with no bound facts and no fallback value sets the flag,
                        // which skips all combination enumeration below. The loop still goes on
                        // over the remaining variables.
                        if (variableCombination.GetValueOrDefault(variable.Name) == null
                            && string.IsNullOrEmpty(factVariable.FallbackValue))
                        {
                            extensionVarIsNotDefined = true;
                        }
                    }
                }

                try
                {
                    // Produces one info line such as " a (3) b (1)" with each variable's local
                    // name and its count of items or sequences.
                    StringBuilder sb = new StringBuilder("Переменные для подбора комбинаций:");
                    foreach (KeyValuePair<System.Xml.XmlQualifiedName, IList<IFactItem>> entry in VariableItems)
                    {
                        sb.Append($" {entry.Key.Name} ({entry.Value.Count})");
                    }
                    foreach (KeyValuePair<System.Xml.XmlQualifiedName, IList<IList<IFactItem>>> entry in VariableSequences)
                    {
                        sb.Append($" {entry.Key.Name} ({entry.Value.Count})");
                    }
                    log.Info(sb.ToString());

                    DateTime start = DateTime.Now;
                    if (!extensionVarIsNotDefined)
                    {
                        // With implicit filtering on and CheckIfAllVarsHaveContextNameFiltersOnly
                        // true, CheckCombinationsReestrInt pushes each combination to the
                        // callback. Otherwise GetCombinationsInt1 yields combinations that are
                        // handled one by one through fc.Facts. Both paths give the same test, this
                        // and resultConsumer to the handler.
                        if (ImplicitFiltering && CheckIfAllVarsHaveContextNameFiltersOnly())
                        {
                            CheckCombinationsReestrInt(xpath2ExpressionEvaluator, instanceDocument, VariableEvaluationOrder, variableCombination,
                                combination =>
                                {
                                    vex.HandleNewCombinationExpression(xpath2ExpressionEvaluator,
                                        formulaProcessor.Taxonomy, instanceDocument, this, formulaProcessor, Test, combination, resultConsumer);
                                });
                        }
                        else
                        {
                            foreach (var fc in GetCombinationsInt1(xpath2ExpressionEvaluator, instanceDocument, VariableEvaluationOrder, variableCombination))
                            {
                                vex.HandleNewCombinationExpression(xpath2ExpressionEvaluator,
                                    formulaProcessor.Taxonomy, instanceDocument, this, formulaProcessor, Test, fc.Facts, resultConsumer);
                            }
                        }

                        DateTime end = DateTime.Now;
                        log.Debug($"Перебор комбинаций завершен за {(end - start).TotalSeconds} сек ({start} - {end})");
                    }
                }
                catch (XbrAssertionTimeoutException)
                {
                    throw;
                }
                catch (XbrAssertionUserCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    log.Error($"Ошибка при проверке комбинаций valueAssertionid = {Id}, ({Test})");
                    throw;
                }

                // An assertion with no fact variables is also evaluated once with an empty fact
                // map, after whatever the enumeration above produced.
                if (!FactVariables.Any())
                {
                    vex.HandleNewCombinationExpression(xpath2ExpressionEvaluator,
                        formulaProcessor.Taxonomy, instanceDocument, this, formulaProcessor, Test, new Dictionary<System.Xml.XmlQualifiedName, IFactItem>(), resultConsumer);
                }
            }
            catch (XbrAssertionTimeoutException)
            {
                throw;
            }
            catch (XbrAssertionUserCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Catches failures from the whole method, including those already logged by the
                // inner catches, and rethrows with the original stack.
                log.Error($"Ошибка при проверке valueAssertion.id = {Id}, ({Test})");
                throw;
            }
        }
    }
}
