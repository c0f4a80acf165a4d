/*
 * Runs XBRL assertion validation over a DTS and collects the outcomes. The main constructor does
 * all of the work. It first evaluates assertions grouped in assertion sets, then the standalone
 * existence and value assertions. It checks the cancellation source between stages and swallows
 * each stage's exceptions, so later stages still run. Finally it resets the log appenders'
 * threshold to Info. Assertions receive this processor, and LogAssertionEvaluationResult and
 * LogAssertionException append unsatisfied results and failures to the caller-supplied
 * EvaluationResults list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq.Expressions;

using System.Threading;

using log4net;
using Saxon.Api;

using XbrlConverter.Assertion;
using XbrlConverter.Assertion.ExtensionFunctions;
using XbrlConverter.Assertion.Linkbase;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Expression;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.Instance;



using log4net.Config;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Core;

namespace XbrlConverter.Assertion.Formula
{
    /// <summary>
    /// Processes XBRL formulas and produces an indication whether the provided
    /// document satisfies or not specified formulas. 
    /// </summary>
    public class FormulaProcessor
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal int assertionsSatisfied = 0;
        internal int assertionsNotSatisfied = 0;

        /// <summary>
        /// The main constructor replaces this with the DTS formula namespace map, so the initial
        /// empty dictionary only survives under the second constructor.
        /// </summary>
        Dictionary<String, String> namespaces = new Dictionary<String, String>();
        private XNamespace xbrli   =  "http://www.xbrl.org/2003/instance";
        private XNamespace link    = "http://www.xbrl.org/2003/linkbase";
        private XNamespace xbrldi  = "http://xbrl.org/2006/xbrldi";
        private XNamespace formulaNS = "http://xbrl.org/2008/formula";

        /// <summary>
        /// A caller-owned list passed to the main constructor; the second constructor leaves it
        /// null.
        /// </summary>
        public List<AssertionEvaluationResult> EvaluationResults { get; }

        /// <summary>
        /// Turns an exception raised while evaluating an assertion into a failed
        /// AssertionEvaluationResult. The result carries the assertion's test, type name, id and,
        /// when set, the severity id from MessageUnsatisfiedSeverity, and is appended only if
        /// EvaluationResults exists.
        /// </summary>
        public void LogAssertionException (VariableSetAssertion assertion, Exception ex, String message)
        {
            log.Fatal ("Assertion: " + assertion.Test);
            log.Fatal ("message: " + message, ex);
            log.Fatal ("exception: " + message, ex);
            var msg = new AssertionEvaluationResult () { Test = assertion.Test };
            // The English prefix is 39 characters long, so Substring(39) keeps only the trailing
            // variable part, which is appended to a localized prefix; any other message is kept
            // unchanged.
            if (ex.Message.StartsWith ("No value has been supplied for variable"))
            {
                msg.Messages.Add (new TaxonomyMessage () { TaxonomyMessageString = "Не задано значение переменной" + ex.Message.Substring(39), MessageRole = MessageRole.DEFAULT_DISPLAY_ROLE });
            }
            else
            {
                msg.Messages.Add (new TaxonomyMessage () { TaxonomyMessageString = ex.Message, MessageRole = MessageRole.DEFAULT_DISPLAY_ROLE });
            }

            if (ex != null)
            {
                msg.ExtendedMessage = ex.Message;
            }

            if (assertion.MessageUnsatisfiedSeverity != null)
            {
                msg.TaxonomySeverityId = assertion.MessageUnsatisfiedSeverity.HrefResourceId;
            }

            msg.AssertionType = assertion.GetType().ToString();
            msg.VariableSetAssertionId = assertion.Id;
            EvaluationResults?.Add (msg);
            }

        /// <summary>
        /// Only results whose IsSatisfied is anything other than true are stamped with the
        /// assertion type and id and added to EvaluationResults, which must then be non-null. Both
        /// outcomes are logged at Warn level, with the test followed by one concept(context) line
        /// per variable.
        /// </summary>
        public void LogAssertionEvaluationResult (VariableSetAssertion assertion, AssertionEvaluationResult evaluationResult)
        {
            if (evaluationResult.IsSatisfied != true)
            {
                evaluationResult.AssertionType = assertion.GetType().ToString();
                evaluationResult.VariableSetAssertionId = assertion.Id;

                EvaluationResults.Add (evaluationResult);

                var messagestring = "FAILED\r\n" + assertion.Test + "\r\n";
                foreach (LogAssertionVariableData v in evaluationResult.Variables)
                {
                    messagestring += v.Concept.ConceptName + "(" + v.Context.ContextRefName + ")\r\n";
                }
                log.Warn (messagestring);
            }
            else
            {
                string messagestring = "SATISFIED\r\n" + assertion.Test + "\r\n";
                foreach (LogAssertionVariableData v in evaluationResult.Variables)
                {
                    messagestring += v.Concept.ConceptName + "(" + v.Context.ContextRefName + ")\r\n";
                }
                log.Warn (messagestring);
            }
        }

        public DTS Dts { get; private set; }

        private List<XElement> itemsFormula;

        public List<XElement> ItemsFormula
        {
            get => itemsFormula;
            set => itemsFormula = value;
        }



        /// <summary>
        /// Zeroed at the start of each pass and advanced only for assertions that pass the
        /// selection filter, giving the 1-based position shown in progress messages.
        /// </summary>
        public int CurrentFormulaIndex { get; internal set; }
        /// <summary>
        /// Holds a CancellationTokenSource; when it is null, every cancellation check is skipped.
        /// </summary>
        public CancellationTokenSource CancellationToken { get; }
        public int? TimeoutMin { get; private set; }

        /// <summary>
        /// Ids of the assertions to run in the standalone pass; null runs all of them. The
        /// assertion-set pass does not consult this.
        /// </summary>
        public HashSet<string> SelectedFormulaItems { get; }


        /// <summary>
        /// Initializes an instance of FormulaProcessor
        /// </summary>
        /// <param name="dts">Instance of the DTS</param>
        public FormulaProcessor (DTS dtsXbrl, bool createHtml, OperationStartMessage operationStartHandler, int? timeoutMin, CancellationTokenSource token, List<AssertionEvaluationResult> evaluationResults, HashSet<string> selectedformulaitems)
        {
            CancellationToken = token;
            log.Info("Валидация по формулам");

            Dts = dtsXbrl;
            namespaces = dtsXbrl.DtsFormula.Namespaces;

            itemsFormula = new List<XElement>();

            EvaluationResults = evaluationResults;


            TimeoutMin = timeoutMin;


            SelectedFormulaItems = selectedformulaitems;


            // Each stage has its own try, so a failure in the assertion-set pass does not stop the
            // standalone pass. An early return on cancellation still runs the finally block.
            try
            {
                if (CancellationToken != null && CancellationToken.IsCancellationRequested)
                    return;

                log.Info("EvaluateAssertionSets");
                try
                {
                    EvaluateAssertionSets (operationStartHandler);
                }
                catch (Exception ex)
                {
                    log.Error("В EvaluateAssertionSets произошла ошибка. ", ex);
                }


                if (CancellationToken != null && CancellationToken.IsCancellationRequested)
                    return;

                log.Info("EvaluateAssertions");
                try
                {
                    EvaluateAssertions (operationStartHandler);
                }
                catch (Exception ex)
                {
                    log.Error("В EvaluateAssertions произошла ошибка. ", ex);
                }


                if (CancellationToken != null && CancellationToken.IsCancellationRequested)
                    return;

                log.Info("EvaluateFormulas");
          
            }
            catch (Exception ex)
            { 
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Restores the Info threshold on the known appenders whether evaluation finished,
                // failed or was cancelled; any error here is ignored.
                try
                {
                    SetAppendersLevel(Level.Info);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Records the DTS and writes a trace header, but runs no evaluation and leaves
        /// EvaluationResults, SelectedFormulaItems and CancellationToken null.
        /// </summary>
        public FormulaProcessor (DTS dtsXbrl, string message)
        {
            Dts = dtsXbrl;
            log.Info("\n\nFormula trace - " + message);
        }
        
        private void EvaluateAssertions (OperationStartMessage operationStartHandler)
        {
            LogManager.GetRepository().GetAppenders();

            // This is the total shown in progress messages: the number of selected ids when a
            // selection exists, otherwise existence plus value assertion counts (for example, 3
            // and 5 give 8). Selected ids that match no assertion still count toward it.
            var assertioncount = SelectedFormulaItems != null ?
                    SelectedFormulaItems.Count().ToString() :
                    (Dts.DtsFormula.ValueAssertions.Count + Dts.DtsFormula.ExistenceAssertions.Count).ToString();
            
            CurrentFormulaIndex = 0;

            // Existence assertions run before value assertions, and the index keeps counting
            // across both loops.
            if (Dts.DtsFormula.ExistenceAssertions.Count > 0)
            {
                foreach (var existenceAssertion in Dts.DtsFormula.ExistenceAssertions)
                {
                    if (
                        SelectedFormulaItems == null ||
                        SelectedFormulaItems.Contains(existenceAssertion.Id))

                    {
                        // The index is advanced before the cancellation check, so on cancellation
                        // it already includes the assertion that was not run.
                        CurrentFormulaIndex++;
                        if (CancellationToken != null && CancellationToken.IsCancellationRequested)
                            return;


                        operationStartHandler?.Invoke($"Проверка формулы {existenceAssertion.Id} " +
                                                      $"{CurrentFormulaIndex} из {assertioncount}");


                        log.Info("Валидация формулы " + (existenceAssertion.Id ?? existenceAssertion.Label));
                        // A failing existence assertion is logged by id or label, without the
                        // exception details, and the loop moves on.
                        try
                        {
                            existenceAssertion.EvaluateAssertion(Dts.InstanceXbrlDoc, this);
                        }
                        catch
                        {
                            log.Error("Произошла ошибка во время existenceAssertion.EvaluateAssertion. " + (existenceAssertion.Id ?? existenceAssertion.Label));
                        }
                    }
                }
            }
            if (Dts.DtsFormula.ValueAssertions.Count > 0)
            {
                foreach (var valueAssertion in Dts.DtsFormula.ValueAssertions)
                {
                    if (
                        SelectedFormulaItems == null ||
                        SelectedFormulaItems.Contains(valueAssertion.Id))
                    {
                        CurrentFormulaIndex++;

                        if (CancellationToken != null && CancellationToken.IsCancellationRequested)
                            return;


                        operationStartHandler?.Invoke($"Проверка формулы {valueAssertion.Id} " +
                                                      $"{CurrentFormulaIndex} из {assertioncount}");

                        // A failing value assertion is logged with its exception and echoed to the
                        // console, then the loop continues.
                        try
                        {
                            valueAssertion.EvaluateAssertion(Dts.InstanceXbrlDoc, this);
                        }
                        catch (Exception ex)
                        {
                            log.Error("В EvaluateAssertions произошла ошибка во время valueAssertion.EvaluateAssertion. ", ex);
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Changes the threshold only on appenders named RichTextBoxAppender or
        /// RollingFileAppender; every other appender keeps its level.
        /// </summary>
        private static void SetAppendersLevel (Level level)
            {
                foreach (var appender in LogManager.GetRepository().GetAppenders().OfType<AppenderSkeleton>() )
                {
                    if (appender.Name == "RichTextBoxAppender")
                    {
                        appender.Threshold = level;
                    }
                    if (appender.Name == "RollingFileAppender")
                    {
                        appender.Threshold = level;
                    }
                }
            }

            /// <summary>
            /// Casts the repository to Hierarchy, so a repository of another type throws
            /// InvalidCastException; otherwise returns the root logger's level name.
            /// </summary>
            private static string GetRootLogger ()
            {
                var hierarchyRoot = ((Hierarchy)LogManager.GetRepository()).Root;
                return hierarchyRoot.Level.Name;
            }


        /// <summary>
        /// Метод оценивает утверждения, сгрупированные в группы
        /// </summary>
        private void EvaluateAssertionSets (OperationStartMessage operationStartHandler)
        {
            // Runs every assertion set in order, with value assertions before existence assertions
            // within each set, and applies no selection filter or progress messages. Nothing is
            // caught here, so an exception from one assertion ends the whole pass and later sets
            // go unevaluated.
            CurrentFormulaIndex = 0;
            foreach (var assertionSet in Dts.DtsFormula.AssertionSets)
            {
                foreach (var valueAssertion in assertionSet.ValueAssertions)
                {
                    if (CancellationToken != null && CancellationToken.IsCancellationRequested)
                        return;

                    valueAssertion.EvaluateAssertion (Dts.InstanceXbrlDoc, this);
                }

                foreach (var existenceAssertion in assertionSet.ExistenceAssertions)
                {
                    if (CancellationToken != null && CancellationToken.IsCancellationRequested)
                        return;

                    existenceAssertion.EvaluateAssertion (Dts.InstanceXbrlDoc, this);
                }
            }
        }
    }
}
