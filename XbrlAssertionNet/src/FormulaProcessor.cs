/*
 * Builds the taxonomy's existence and value assertions in parallel when constructed, and later
 * evaluates a chosen subset of them against an XBRL instance document. The constructor creates a
 * limited-concurrency task factory. It uses that factory both to construct assertion objects from
 * matching link resources and to collect the dimension members the taxonomy uses, then blocks
 * until all of that work is done. EvaluateAssertions reuses the same factory: it reads the
 * instance, applies parameter values, runs each selected assertion as its own task and passes
 * results to the caller's consumer. It then waits on a countdown until every started task has
 * signalled.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Log;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Utilities;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.xbrl_org_2008_existence_assertion;
using XbrlTaxonomyNet.XML.xbrl_org_2008_value_assertion;
using XPath2ExpressionNet;

namespace XbrlAssertionNet
{
    /// <summary>
    /// Assertions built in the constructor are kept in thread-safe bags and shared by every later
    /// call to EvaluateAssertions.
    /// </summary>
    public class FormulaProcessor : FormulaBase
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor tasks fill these bags concurrently, so their order does not follow the
        /// taxonomy.
        /// </summary>
        private readonly ConcurrentBag<ExistenceAssertion> existenceAssertions = new ConcurrentBag<ExistenceAssertion>();
        private readonly ConcurrentBag<ValueAssertion> valueAssertions = new ConcurrentBag<ValueAssertion>();

        IDictionary<Link, ISet<ExistenceAssertion>> existenceAssertionsByLink = new ConcurrentDictionary<Link, ISet<ExistenceAssertion>>();
        IDictionary<Link, ISet<ValueAssertion>> valueAssertionsByLink = new ConcurrentDictionary<Link, ISet<ValueAssertion>>();

        private ISet<XmlQualifiedName> usedMembersSet;
        /// <summary>
        /// Holds the constructor's tasks so Task.WaitAll can block on them; evaluation tasks are
        /// not added here.
        /// </summary>
        private ConcurrentBag<Task> tasks = new ConcurrentBag<Task>();

        /// <summary>
        /// Both are set only when the taxonomy has links that can hold assertions. The factory caps
        /// parallelism at the scheduler's level and is reused by EvaluateAssertions.
        /// </summary>
        LimitedConcurrencyLevelTaskScheduler lcts;
        TaskFactory factory;

        public IDictionary<Link, ISet<ExistenceAssertion>> ExistenceAssertionsByLink { get => existenceAssertionsByLink; }
        public IDictionary<Link, ISet<ValueAssertion>> ValueAssertionsByLink { get => valueAssertionsByLink; }

        private long timeOut = 0;

        private CancellationTokenSource cancellationToken = new CancellationTokenSource();
        public long TimeOut { get => timeOut; set => timeOut = value; }
        /// <summary>
        /// Assigning null replaces the source with a new, uncancelled one, so evaluation always has
        /// a token to pass on.
        /// </summary>
        public CancellationTokenSource CancellationToken { get => cancellationToken; set => cancellationToken = value ?? new CancellationTokenSource(); }
        /// <summary>
        /// Optional hooks, each skipped when null; the per-assertion ones run on worker threads.
        /// </summary>
        public Action<IList<VariableSetAssertion>> BeforeStartAssertionsEvaluationAction { get; set; }
        public Action<FormulaProcessor> AfterFinishAssertionsEvaluationAction { get; set; }
        public Action<VariableSetAssertion> BeforeAssertionEvaluationAction { get; set; }
        public Action<VariableSetAssertion> AfterAssertionEvaluationAction { get; set; }

        private IDictionary<XmlQualifiedName, XPath2Value> parameterValues;
        public IDictionary<XmlQualifiedName, XPath2Value> ParameterValues { get => parameterValues; set => parameterValues = value; }

        public ISet<XmlQualifiedName> UsedMembersSet { get => usedMembersSet; }

        /// <summary>
        /// A numberOfThreads of zero or less means one worker per processor.
        /// </summary>
        public FormulaProcessor(ITaxonomyXBRL taxonomy, int numberOfThreads) : base(taxonomy, null)
        {
            // Keeps only links that can hold formula resources by dropping definition, footnote,
            // label, calculation and reference links.
            List<Link> linksForDetect = Taxonomy.Links.Where(p => !(p.link is definitionLink) && !(p.link is footnoteLink) && !(p.link is labelLink) && !(p.link is calculationLink)  && !(p.link is referenceLink)).ToList();
            // With no such link the constructor returns early: no assertions are loaded and
            // UsedMembersSet stays null.
            if (linksForDetect == null || !linksForDetect.Any())
                return;

            // Example: 0 on an 8-core machine gives 8 workers, while 100000 is clamped to 65534.
            int numOfThr = numberOfThreads <= 0 ? Environment.ProcessorCount : Math.Min(numberOfThreads, 65534);
            lcts = new LimitedConcurrencyLevelTaskScheduler(numOfThr);
            factory = new TaskFactory(lcts);

            // Runs alongside the assertion builds; the field is written once this task ends and is
            // ready after the WaitAll below.
            tasks.Add(factory.StartNew(() => { usedMembersSet = FillUsedMembersSet(); }));

            IList<Tuple<existenceAssertion, Tuple<IElement, Link>>> listEA = Taxonomy.FindElementsOfType<existenceAssertion>(linksForDetect);

            if (listEA.Any())
                foreach (Tuple<existenceAssertion, Tuple<IElement, Link>> item in listEA)
                {
                    // Copied into locals so each task closure captures its own resource and link.
                    Resource eaResource = (Resource)item.Item2.Item1;
                    Link eaEnclosingLink = item.Item2.Item2;

                    tasks.Add(factory.StartNew(() =>
                    {
                        try
                        {
                            DateTime startTime = DateTime.Now;

                            // If construction throws, the error is logged with the resource id and
                            // that assertion is simply absent from later evaluation.
                            ExistenceAssertion ea = new ExistenceAssertion(Taxonomy, eaResource, eaEnclosingLink, this, this);
                            existenceAssertions.Add(ea);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Ошибка создания ExistenceAssertion id=" + eaResource.id, ex);
                        }
                    }));
                }
            // Value assertions are found and built the same way as the existence assertions above.
            IList<Tuple<valueAssertion, Tuple<IElement, Link>>> listVA = Taxonomy.FindElementsOfType<valueAssertion>(linksForDetect);
            if (listVA.Any())
                foreach (Tuple<valueAssertion, Tuple<IElement, Link>> item in listVA)
                {
                    Resource vaResource = (Resource)item.Item2.Item1;
                    Link vaEnclosingLink = item.Item2.Item2;

                    tasks.Add(factory.StartNew(() =>
                    {
                        try
                        {
                            DateTime startTime = DateTime.Now;

                            ValueAssertion va = new ValueAssertion(Taxonomy, vaResource, vaEnclosingLink, this, this);
                            valueAssertions.Add(va);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Ошибка создания ValueAssertion id=" + vaResource.id, ex);
                        }
                    }));
                }

            // Blocks the constructor until the member set and all assertion builds finish, so the
            // bags are complete once the object exists.
            Task.WaitAll(tasks.ToArray());
        }

        /// <summary>
        /// Synchronized locks on the instance, so concurrent calls run one after another, while
        /// each call still evaluates its assertions in parallel.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void EvaluateAssertions(string instanceFileName, Func<VariableSetAssertion, bool> assertionFilter, Action<AssertionEvaluationResult> assertionResultConsumer)
        {
            // A fresh evaluator is created for each call and shared by all of that call's
            // assertion tasks, which is why each task clears its thread data when done.
            Xpath2ExpressionEvaluator expressionEvaluator = new Xpath2ExpressionEvaluator(Taxonomy);

            log.Info("Чтение инстанса");
            InstanceDocument instanceDocument;
            try
            {
                instanceDocument = InstanceDocument.CreateInstance(expressionEvaluator.Processor, instanceFileName, Taxonomy);
            }
            catch (Exception ex)
            {

                // Any reading failure surfaces as XbrlInstanceReadingException with the original
                // as inner exception, before any assertion runs.
                throw new XbrlInstanceReadingException(ex.Message, ex); ;
            }

            // Extension functions need the loaded instance, so registration must follow reading
            // and precede evaluation.
            expressionEvaluator.RegisterExtensionFunctions(instanceDocument);

            #region установка параметров
            // Supplied names with no matching taxonomy parameter are ignored.
            if (ParameterValues != null)
                foreach (var item in ParameterValues)
                {
                    Parameter p = Taxonomy.Parameters.FirstOrDefault(p => p.Name == item.Key);
                    if (p != null)
                        if (p.As != null && p.As.Name == "date")
                        {
                            // Parameters declared as date must be given exactly as yyyy-MM-dd; any
                            // other text makes ParseExact throw a FormatException, which ends the
                            // whole call.
                            DateTime date = DateTime.ParseExact(item.Value.GetString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                            p?.SetValue(new XPath2Value(date), expressionEvaluator.InformationProvider);
                        }
                        else
                        {
                            // Every other declared type, or no declared type, is set as a plain
                            // string value.
                            p.SetValue(new XPath2Value(item.Value.GetString()), expressionEvaluator.InformationProvider);
                        }
                }
            #endregion

            // Existence assertions come first, then value assertions; a null filter selects all of
            // them.
            List<VariableSetAssertion> assertionsForEvaluate = new List<VariableSetAssertion>();
            if (assertionFilter != null)
            {
                assertionsForEvaluate.AddRange(existenceAssertions.Where(assertionFilter));
                assertionsForEvaluate.AddRange(valueAssertions.Where(assertionFilter));
            }
            else
            {
                assertionsForEvaluate.AddRange(existenceAssertions);
                assertionsForEvaluate.AddRange(valueAssertions);
            }

            BeforeStartAssertionsEvaluationAction?.Invoke(assertionsForEvaluate);

            // Counts one per selected assertion. With none selected the count starts at zero and
            // the wait below returns at once.
            CountdownEvent cdl = new CountdownEvent(assertionsForEvaluate.Count);

            // Tasks are started without being kept; completion is tracked only through the
            // countdown.
            foreach (var assertion in assertionsForEvaluate)
                factory.StartNew(() =>
                {
                    // Flips to true once the assertion reports any result; it is typed object so
                    // the object overload of Interlocked.Exchange can be used.
                    object evaluated = false;
                    DateTime startValdationTime = DateTime.Now;

                    try
                    {
                        // Tags log lines written on this worker with the assertion id until the
                        // finally block clears the context.
                        log4net.ThreadContext.Properties["assertionId"] = assertion.Id;

                        BeforeAssertionEvaluationAction?.Invoke(assertion);

                        // All assertions share the processor's cancellation source, so one Cancel
                        // reaches every running assertion that checks it.
                        assertion.CancellationToken = CancellationToken;
                        log.Info("Начало проверки контрольного соотношения id = " + assertion.Id);
                        // Results are forwarded as they arrive. Because assertions run in
                        // parallel, the consumer can be called from several threads at once.
                        assertion.EvaluateAssertion(expressionEvaluator, instanceDocument, this, p =>
                        {
                            Interlocked.Exchange(ref evaluated, true);
                            assertionResultConsumer.Invoke(p);
                        });
                        // When no result was reported, an empty result for the assertion is sent,
                        // so the consumer hears about each assertion that ran at least once.
                        if (!(bool)evaluated)
                            assertionResultConsumer.Invoke(new AssertionEvaluationResult(assertion));
                        AfterAssertionEvaluationAction?.Invoke(assertion);
                        log.Info($"Проверка контрольного соотношения id = {assertion.Id} завершена за {(DateTime.Now - assertion.StartTime).TotalMilliseconds} мсек");
                    }
                    catch (XbrAssertionUserCanceledException cex)
                    {
                        // Cancellation, timeout and other failures are only logged here; each
                        // still yields a fallback result if none was sent.
                        log.Error("Проверка контрольного соотношения отменена пользователем id = " + assertion.Id, cex);
                        if (!(bool)evaluated)
                            assertionResultConsumer.Invoke(new AssertionEvaluationResult(assertion));
                    }
                    catch (XbrAssertionTimeoutException tex)
                    {
                        log.Error("Проверка контрольного соотношения остановлена id = " + assertion.Id, tex);
                        if (!(bool)evaluated)
                            assertionResultConsumer.Invoke(new AssertionEvaluationResult(assertion));
                    }
                    catch (Exception exception)
                    {
                        log.Error("Произошла ошибка во время выполнения проверки контрольного соотношения id = " + assertion.Id, exception);
                        if (!(bool)evaluated)
                            assertionResultConsumer.Invoke(new AssertionEvaluationResult(assertion));

                    }
                    finally
                    {
                        // Signalling in finally keeps the countdown accurate even when evaluation
                        // throws. Clearing thread data matters because the scheduler reuses
                        // threads across assertions.
                        cdl.Signal();
                        log4net.ThreadContext.Properties.Clear();
                        expressionEvaluator.ClearThreadData();
                    }
                }, CancellationToken.Token);

            log.Info($"Ожидание завершения {cdl.CurrentCount} процессов");
            // A task cancelled before it starts never signals. In that case this wait throws
            // OperationCanceledException on the same token, and the after-finish hook is skipped.
            cdl.Wait(CancellationToken.Token);
            AfterFinishAssertionsEvaluationAction?.Invoke(this);
        }

        /// <summary>
        /// Collects QNames of dimension members from two sources. The first is the taxonomy's
        /// per-link dimension member table; the second is the targets of dimension-domain and
        /// domain-member arcs in definition links. The hash set removes duplicates.
        /// </summary>
        private ISet<XmlQualifiedName> FillUsedMembersSet()
        {
            ISet<XmlQualifiedName> usedMembersSet = new HashSet<XmlQualifiedName>();

            foreach (var linkLt in Taxonomy.Dimensions.DimensionMembers.DmByLink)
            {
                foreach (var hyperCube in linkLt.Value)
                {
                    foreach (var member in hyperCube.Value)
                    {
                        usedMembersSet.Add(member.Key);
                    }
                }
            }
            List<Link> links = Taxonomy.Links.Where(p => p.link is definitionLink).ToList();
            foreach (Link link in links)
            {
                List<DefinitionArc> highCubeDomainArcs = link.Children.Where(p => p is DefinitionArc).Select(p => (DefinitionArc)p).Where(darc => "http://xbrl.org/int/dim/arcrole/dimension-domain".Equals(darc.arcrole) || "http://xbrl.org/int/dim/arcrole/domain-member".Equals(darc.arcrole)).ToList();

                foreach (DefinitionArc darc in highCubeDomainArcs)
                {
                    List<Concept> domainHierarchy = Taxonomy.GetElementByLabel(link, darc.to).Where(p => p is Concept).Select(p => (Concept)p).ToList();
                    domainHierarchy.ForEach(p =>
                    {
                        usedMembersSet.Add(p.Qname);
                    });
                }
            }
            return usedMembersSet;
        }
    }
}
