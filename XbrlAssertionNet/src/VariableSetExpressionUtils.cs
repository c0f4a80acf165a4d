/*
 * Evaluates an assertion's test expression for one combination of bound fact values. A variable
 * bound one value at a time that holds several items is fanned out into separate evaluation rows.
 * General variables that depend on a fanned-out variable are recomputed for each row. Each row
 * that passes every precondition is evaluated, and an AssertionEvaluationResult is built with
 * severity, compiled messages and variable data, then handed straight to the caller's consumer.
 * Message text is compiled by replacing each {expression} with its XPath result. The set of
 * referenced variable names is cached on the instance the first time it is computed.
 */
using log4net;
using Saxon.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using System.Xml;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Log;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XPath2ExpressionNet;

namespace XbrlAssertionNet
{
    public class VariableSetExpressionUtils
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Names referenced by the test and all preconditions. This set is computed from the first
        /// test seen and reused on later calls whatever test is passed.
        /// </summary>
        private HashSet<XmlQualifiedName> testVars;
        private HashSet<XmlQualifiedName> precondVars;

        /// <summary>
        /// Retrieves variable combinations and evaluates precondition for assertion processing.
        /// </summary>
        public void HandleNewCombinationExpression(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
          ITaxonomyXBRL taxonomyXBRL,
          InstanceDocument instanceDocument,
          VariableSetAssertion variableSetAssertion,
          FormulaProcessor formulaProcessor,
          string test,
          IDictionary<XmlQualifiedName, IFactItem> combination,
          Action<AssertionEvaluationResult> resultConsumer)
        {
            {
                DateTime startTime = DateTime.Now;
                var factVars = new List<IExpressionVariable>();
                // Each combination entry is wrapped with the bind-as-sequence flag of its fact or
                // general variable definition. Unknown names and other variable kinds get false.
                foreach (var e in combination)
                {
                    var val = e.Value;
                    var isBindAsSequence = false;
                    var variable = variableSetAssertion.GetVariable(e.Key);
                    if (variable != null)
                    {
                        if (variable is FactVariable)
                        {
                            isBindAsSequence = ((FactVariable)variable).IsBindAsSequence;
                        }
                        else if (variable is GeneralVariable)
                        {
                            isBindAsSequence = ((GeneralVariable)variable).IsBindAsSequence;
                        }
                    }
                    var xPath2ExpressionVariable = new XPath2ExpressionVariable(e.Key, val, isBindAsSequence);
                    factVars.Add(xPath2ExpressionVariable);
                }

                if (testVars == null)
                {
                    testVars = Utils.GetVaribles(test).Select(p => new XmlQualifiedName(p)).ToHashSet();
                    if (variableSetAssertion.Preconditions.Any() && precondVars == null)
                    {
                        foreach (var p in variableSetAssertion.Preconditions)
                        {
                            // precondVars ends up holding the last precondition's names, while
                            // testVars accumulates the names from all of them.
                            precondVars = Utils.GetVaribles(p.Test).Select(p => new XmlQualifiedName(p)).ToHashSet();
                            testVars.UnionWith(precondVars);
                        }
                    }
                }

                // Checked before computing values, which may be costly.
                variableSetAssertion.CheckTimeout();

                // Starts with one empty row. Each variable below is either added to every row or
                // splits rows. For example, two rows and a three-valued variable become six rows.
                var listOfFactVars = new List<List<IExpressionVariable>> { new List<IExpressionVariable>() };
                var varSetHandle = new HashSet<XmlQualifiedName>();
                // Values for the needed names, computed from the combination and materialised
                // before rows are built. varSetHandle records the names that have already split
                // rows.
                foreach (var v in variableSetAssertion.GetVariableVals4Expression(xpath2ExpressionEvaluator, taxonomyXBRL, instanceDocument, testVars, factVars, false).ToList())
                {
                    {
                        var var = variableSetAssertion.GetVariable(v.Name);
                        if (var is GeneralVariable generalVariable)
                        {
                            // A general variable that depends on an already split variable is
                            // recomputed per row. Its old binding is dropped and it is evaluated
                            // from that row's own bindings, so each row's value matches that row's
                            // choice.
                            if (varSetHandle.Any(p => generalVariable.DependOnVariables.Contains(p)))
                            {
                                var newList = new List<List<IExpressionVariable>>();
                                foreach (var oldList in listOfFactVars)
                                {

                                    var newFactVars = oldList.Where(p => !p.Name.Equals(v.Name)).ToList();
                                    var dependentSequenceVals = variableSetAssertion.GetVariableVals4Expression(xpath2ExpressionEvaluator, taxonomyXBRL, instanceDocument, new HashSet<XmlQualifiedName> { v.Name }, newFactVars, false);
                                    // Only results for this variable's name are kept from the
                                    // recomputation.
                                    newFactVars.AddRange(dependentSequenceVals.Where(p => p.Name.Equals(v.Name)).ToList());

                                    newList.Add(newFactVars);
                                }
                                listOfFactVars = newList;
                            }
                        }
                    }

                    // A variable not bound as a sequence splits the rows. The row list is copied
                    // and then rebuilt in place.
                    if (!v.BindAsSequence && v is XPath2ExpressionVariable x)
                    {
                        var oldListOfFactVars = new List<List<IExpressionVariable>>(listOfFactVars);
                        varSetHandle.Add(v.Name);

                        listOfFactVars.Clear();
                        foreach (var oldFactVars in oldListOfFactVars)
                        {
                            // A binding already present in the row, such as a per-row recomputed
                            // value, is used in preference to the shared value.
                            var processedVar = oldFactVars.Where(p => p.Name.Equals(v.Name)).FirstOrDefault();
                            XdmValue vals = v.GetXdmValue();
                            if (processedVar != null)
                            {
                                vals = processedVar.GetXdmValue();
                            }
                            // Example: a row R and a value with items a and b produce R+{v=a} and
                            // R+{v=b}. Null items are skipped. An item that is not an XdmItem
                            // yields a row without this variable.
                            if (vals.Count > 1)
                            {
                                foreach (var val in vals)
                                {
                                    if (val != null)
                                    {
                                        var newLevelVars = oldFactVars.Where(p => !p.Name.Equals(v.Name)).ToList();
                                        if (val is XdmItem)
                                        {
                                            var v2 = new XPath2ExpressionVariable(v.Name, new FactValue(val), v.BindAsSequence);
                                            newLevelVars.Add(v2);
                                        }
                                        listOfFactVars.Add(newLevelVars);
                                    }
                                }
                            }
                            else
                            {
                                // With zero or one item the row is kept, and v is added only when
                                // the row has no binding for it yet.
                                if (processedVar == null)
                                {
                                    oldFactVars.Add(v);
                                }
                                listOfFactVars.Add(oldFactVars);
                            }
                        }
                    }
                    else
                    {
                        // Sequence-bound values are added whole to every row that lacks a binding
                        // of that name.
                        foreach (var oldFactVars in listOfFactVars)
                        {
                            if (oldFactVars.Where(p => p.Name.Equals(v.Name)).FirstOrDefault() == null)
                            {
                                oldFactVars.Add(v);
                            }
                        }
                    }
                }
                // For each row, the timeout and cancellation are checked first. The preconditions
                // are evaluated in order and stop at the first false one, and a row that fails
                // produces no result. Evaluation errors are logged with the assertion id and
                // rethrown.
                foreach (var factVarsI in listOfFactVars)
                {

                    variableSetAssertion.CheckTimeout();
                    var match = true;

                    if (variableSetAssertion.Preconditions.Any())
                    {
                        foreach (var p in variableSetAssertion.Preconditions)
                        {
                            try
                            {
                                match = xpath2ExpressionEvaluator.EvaluateBooleanExpression(p.Test, factVarsI, instanceDocument.XdmNode);
                                if (!match) break;
                            }
                            catch (Exception)
                            {
                                log.Error($"Ошибка при проверке precondition id = {variableSetAssertion.Id} ({p.Test})");
                                throw;
                            }
                        }
                    }

                    if (match)
                    {

                        bool exp = false;

                        try
                        {
                            exp = xpath2ExpressionEvaluator.EvaluateBooleanExpression(test, factVarsI, instanceDocument.XdmNode);
                        }
                        catch (Exception)
                        {
                            log.Error($"Ошибка при проверке выражения id = {variableSetAssertion.Id} ({test})");
                            throw;
                        }

                        {
                            // Each result is passed to the consumer as soon as its row is
                            // evaluated, not collected.
                            var evalResult = BuildMessage4Expression(exp, xpath2ExpressionEvaluator, taxonomyXBRL, instanceDocument, variableSetAssertion, test, factVarsI);
                            resultConsumer(evalResult);
                        }
                    }
                }
            }
            return;
        }
        public AssertionEvaluationResult BuildMessage4Expression(bool evaluateResultBool,
          Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
          ITaxonomyXBRL taxonomyXBRL,
          InstanceDocument instanceDocument,
          VariableSetAssertion variableSetAssertion,
          string test,
          IList<IExpressionVariable> factVars)
        {
            // A true result gives OK severity with the satisfied messages. A false result gives
            // the assertion's unsatisfied severity, error by default, with the unsatisfied
            // messages. Both branches overwrite the NOT_EVALUATED start value.
            List<Message> messages = null;

            var severity = SeverityEnum.OK;
            var assertionResult = EvaluationResultEnum.NOT_EVALUATED;

            if (evaluateResultBool)
            {
                severity = SeverityEnum.OK;
                assertionResult = EvaluationResultEnum.TRUE;
                messages = variableSetAssertion.SatisfiedMessage;
            }
            else
            {
                assertionResult = EvaluationResultEnum.FALSE;
                severity = variableSetAssertion.AssertionUnsatisfiedSeverity.From();
                messages = variableSetAssertion.UnsatisfiedMessage;
            }

            var taxonomyMessages = new List<TaxonomyMessage>();
            var varData = new List<LogAssertionVariableData>();

            if (messages != null)
            {
                // Every non-null message is compiled against the same row and keeps its role and
                // language.
                foreach (var assertionMessage in messages)
                {
                    if (assertionMessage != null)
                    {
                        var message = CompileMessage4Expression(xpath2ExpressionEvaluator, taxonomyXBRL, instanceDocument, variableSetAssertion, assertionMessage, factVars);
                        taxonomyMessages.Add(new TaxonomyMessage(message, assertionMessage.Role.From(), assertionMessage.Lang));
                    }
                }
            }

            // Variable data comes only from XPath2ExpressionVariable entries. A sequence-bound
            // fact variable whose value maps back to original facts expands into one entry per
            // fact. For example, three facts for a give a[0], a[1] and a[2]. Otherwise one entry
            // is made.
            foreach (var factVar in factVars)
            {
                var xpath2ExpressionVariable = factVar as XPath2ExpressionVariable;

                if (xpath2ExpressionVariable != null)
                {
                    var variable = variableSetAssertion.GetVariable(factVar.Name) as FactVariable;
                    if (variable != null)
                    {
                        if (variable.IsBindAsSequence == true)
                        {
                            var factXdmArrayToOriginalReadOnlyFactItems = variableSetAssertion.GetFactXdmArrayToOriginalSequenceFacts();
                            IList<IFactItem>? factItems = factXdmArrayToOriginalReadOnlyFactItems.GetValueOrDefault(xpath2ExpressionVariable.Value);
                            if (factItems != null)
                            {
                                for (int i = 0; i < factItems.Count; i++)
                                {
                                    varData.Add(CreateVariableInfoToEvaluationResult(factVar.Name, $"{factVar.Name.Name}[{i}]", variableSetAssertion, factItems[i]));
                                }
                            }
                            else
                            {
                                varData.Add(CreateVariableInfoToEvaluationResult(factVar.Name, factVar.Name.Name, variableSetAssertion, xpath2ExpressionVariable.Value));
                            }
                        }
                        else
                        {
                            varData.Add(CreateVariableInfoToEvaluationResult(factVar.Name, factVar.Name.Name, variableSetAssertion, xpath2ExpressionVariable.Value));
                        }
                    }
                    else
                    {
                        varData.Add(CreateVariableInfoToEvaluationResult(factVar.Name, factVar.Name.Name, variableSetAssertion, xpath2ExpressionVariable.Value));
                    }
                }
            }

            // Existence assertions also get one valueless entry for each concept name in each
            // ConceptNameFilter of each fact variable. Each such entry is labelled with the
            // variable's name.
            if (variableSetAssertion is ExistenceAssertion)
            {
                foreach (var factVariableVar in ((ExistenceAssertion)variableSetAssertion).Variables.Where(p => p is FactVariable).Select(p => (FactVariable)p).ToList())
                {
                    foreach (var filter in factVariableVar.Filters)
                    {
                        if (filter is ConceptNameFilter)
                        {
                            foreach (var qname in ((ConceptNameFilter)filter).ConceptQnames)
                            {
                                varData.Add(CreateVariableInfoToEvaluationResult(factVariableVar.Name, factVariableVar.Name.Name, variableSetAssertion, null));
                            }
                        }
                    }
                }
            }
            if (assertionResult == EvaluationResultEnum.FALSE ||
                 assertionResult == EvaluationResultEnum.TRUE)
            {
                // Debug logging lists each variable's name, concept, context and value. Otherwise
                // only SATISFIED or FAILED is logged at info level.
                if (log.IsDebugEnabled)
                {
                    var message = new StringBuilder();
                    if (assertionResult == EvaluationResultEnum.TRUE)
                    {
                        message.Append($"SATISFIED {test}\n");
                    }
                    else
                    {
                        message.Append($"FAILED {test}\n");
                    }
                    foreach (var d in varData)
                    {
                        message.Append($"{d?.VariableName}={d?.Concept?.ConceptName}({d?.Context?.ContextRef}) {d?.Value}\n");
                    }
                    log.Debug(message.ToString());
                }
                else
                {
                    if (assertionResult == EvaluationResultEnum.TRUE)
                    {
                        log.Info("SATISFIED");
                    }
                    else
                    {
                        log.Info("FAILED");
                    }
                }
            }

            // ValueAssertion is reported as a value assertion, and every other subtype as an
            // existence assertion.
            return new AssertionEvaluationResult(variableSetAssertion is ValueAssertion ? AssertionTypeEnum.VALUE_ASSERTION : AssertionTypeEnum.EXISTENCE_ASSERTION,
               variableSetAssertion.Id,
               test,
               assertionResult,
               taxonomyMessages,
               severity,
               varData);
        }

        /// <summary>
        /// Matches a brace-delimited span with no closing brace inside, so nested braces are not
        /// supported. The compiled Regex is created lazily and shared by all instances through the
        /// static field.
        /// </summary>
        static string MESSAGE_EXPRESSION_REGEXP = "\\{[^}]*\\}";
        static Regex? messageExpressionPattern;
        Regex MessageExpressionPattern
        {
            get
            {
                if (messageExpressionPattern == null)
                {
                    messageExpressionPattern =
                       new Regex(MESSAGE_EXPRESSION_REGEXP, RegexOptions.Compiled);
                }
                return messageExpressionPattern;
            }
        }
        string CompileMessage4Expression(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator, ITaxonomyXBRL taxonomyXBRL,
          InstanceDocument instanceDocument,
          VariableSet variableSet,
          Message assertionMessage,
          IList<IExpressionVariable> factVars)
        {
            var message = assertionMessage.Text;
            // Matches are taken over the original text, while replacements go into the working
            // copy. Replace substitutes every occurrence, so a placeholder that is repeated is
            // filled on its first match.
            for (Match varExpr = MessageExpressionPattern.Match(message); varExpr.Success; varExpr = varExpr.NextMatch())
            {
                // Example: "Total {$a + $b}" with a=1 and b=2 evaluates "$a + $b" and yields
                // "Total 3".
                var expression = varExpr.Value.Replace("{", "").Replace("}", "");
                try
                {
                    var vars = Utils.GetVaribles(xpath2ExpressionEvaluator.NamespaceManager, expression);
                    var expressionVars = variableSet.GetVariableVals4Expression(xpath2ExpressionEvaluator, taxonomyXBRL, xpath2ExpressionEvaluator.InstanceDocument, vars, factVars, false);
                    var ss = xpath2ExpressionEvaluator.EvaluateExpression(expression, expressionVars, instanceDocument.XdmNode);
                    message = message.Replace(varExpr.Value, ss.GetString());
                }
                catch (Exception ex)
                {
                    // A placeholder that cannot be evaluated is logged and removed, so the rest of
                    // the message still appears.
                    log.Error("Не удалось полностью сформировать сообщение " + expression + " ", ex);
                    message = message.Replace(varExpr.Value, "");
                }
            }
            return message;
        }
        private LogAssertionVariableData CreateVariableInfoToEvaluationResult(XmlQualifiedName variableQname, string variableName, VariableSetAssertion variableSetAssertion, IGetXdmValue? value)
        {
            var labelRole = "http://www.xbrl.org/2003/role/label";
            // A fact yields its concept, its context (null when it has none), its value and its
            // unit id (empty when it has none), together with the chosen label role.
            if (value is Fact)
            {
                var f1 = (Fact)value;
                {
                    labelRole = "http://www.xbrl.org/2003/role/label";
                    if (f1.Context != null)
                    {
                        if (f1.Context?.Period is PeriodDuration)
                        {
                            labelRole = "http://www.xbrl.org/2003/role/label";
                        }
                        else if (f1.Context.Period is PeriodDuration)
                        {
                            if (variableSetAssertion.GetVariable(variableQname) is FactVariable factVariable)
                            {
                                foreach (var filter in factVariable.Filters)
                                {
                                    if (filter is InstantDurationFilter)
                                    {
                                        switch (((InstantDurationFilter)filter).Boundary)
                                        {
                                            case InstantDurationBoundaryEnum.start: labelRole = "http://www.xbrl.org/2003/role/periodStartLabel"; break;
                                            case InstantDurationBoundaryEnum.end: labelRole = "http://www.xbrl.org/2003/role/periodEndLabel"; break;
                                        }
                                        break;
                                    }
                                    else if (filter is PeriodStartFilter)
                                    {
                                        labelRole = "http://www.xbrl.org/2003/role/periodStartLabel";
                                    }
                                    else if (filter is PeriodEndFilter)
                                    {
                                        labelRole = "http://www.xbrl.org/2003/role/periodEndLabel";
                                    }
                                }
                            }
                        }
                        return new LogAssertionVariableData(variableQname, variableName, new LogConceptData(f1.Qname, variableSetAssertion.Taxonomy), f1.Context == null ? null : new LogContextData(f1.Context, variableSetAssertion.Taxonomy), f1.Value, labelRole, f1.UnitId == null ? "" : f1.UnitId);
                    }
                }
            }
            // Non-fact values carry no concept or context. The value is the string form of the XDM
            // value, or empty when the value is null.
            return new LogAssertionVariableData(variableQname, variableName, null, null, value == null ? "" : new XPath2Value(value.GetXdmValue()).GetString(), labelRole, "");
        }
    }
}
