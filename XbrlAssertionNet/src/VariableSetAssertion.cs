/*
 * An assertion variable set that reads, while it is constructed, its unsatisfied-severity and its
 * satisfied and unsatisfied messages from taxonomy arcs that start at its own resource.
 * EvaluateAssertion here only records the processor's time limit and a start time. CheckTimeout
 * then compares elapsed wall-clock seconds with that limit and also polls an optional cancellation
 * source, throwing to abort the work. Until EvaluateAssertion has run, timeOut is null, so
 * CheckTimeout can only report a cancellation.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using XbrlAssertionNet.Exceptions;
using XbrlAssertionNet.Expression;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Log;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;
using XPath2ExpressionNet;
using static XbrlAssertionNet.Utilities.Utils;

namespace XbrlAssertionNet
{
    public class VariableSetAssertion : VariableSet
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public VariableSetAssertion(ITaxonomyXBRL taxonomy, Resource resource, Link link, FormulaProcessor  formulaProcessor, IParentChild parent) : base(taxonomy, resource, link, formulaProcessor, parent)
        {
            // The base constructor has already set Taxonomy, Link, Label and Resource, which both
            // readers need.
            ReadAssertionUnsatisfiedSeverity();
            ReadMessages();
        }

        /// <summary>
        /// Reads and assigns a severity level to unsatisfied assertions within the taxonomy elements
        /// </summary>
        private void ReadAssertionUnsatisfiedSeverity()
        {
            XbrlTaxonomyNet.Link link = this.Link;
            var linkHref = Href;
            // Only arcs with the severity arcrole count. If several such arcs resolve to known
            // severities, the last one wins. A target that is not a Locator, or that points to an
            // unknown href, leaves the current value unchanged.
            foreach (var arc in Taxonomy.GetArcByStartLabel(link, Label))
            {
                if ("http://xbrl.org/arcrole/2016/assertion-unsatisfied-severity".Equals(arc.arcrole))
                {
                    // Only the first element carrying the arc's target label is examined.
                    var labeledElement = Taxonomy.GetElementByLabelInsideLink(link, arc.to).FirstOrDefault();
                    if (labeledElement != null)
                    {
                        if (labeledElement is Locator)
                        {
                            Locator loc = labeledElement as Locator;
                            if ("http://www.xbrl.org/2016/severities.xml#ERROR".Equals(loc.hrefFromLink))
                            {
                                assertionUnsatisfiedSeverity = AssertionUnsatisfiedSeverityEnum.error;
                            }
                            else if ("http://www.xbrl.org/2016/severities.xml#WARNING".Equals(loc.hrefFromLink))
                            {
                                assertionUnsatisfiedSeverity = AssertionUnsatisfiedSeverityEnum.warning;
                            }
                            else if ("http://www.xbrl.org/2016/severities.xml#OK".Equals(loc.hrefFromLink))
                            {
                                assertionUnsatisfiedSeverity = AssertionUnsatisfiedSeverityEnum.ok;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads messages from the taxonomy and categorizes them as either unsatisfied or satisfied messages.
        /// </summary>
        private void ReadMessages()
        {
            // The callback runs once for each resource reached over the given arcrole. Messages
            // are appended in traversal order, and that order is the order in which results report
            // them.
            TraverseArcs(Taxonomy, Resource, "http://xbrl.org/arcrole/2010/assertion-unsatisfied-message", (taxonomyXBRL, resource, arc, link, parentChild) =>
            {
                var message = Message.CreateMessage(Taxonomy, resource, this);
                this.unsatisfiedMessage.Add(message);
            }, this);
            TraverseArcs(Taxonomy, Resource, "http://xbrl.org/arcrole/2010/assertion-satisfied-message", (taxonomyXBRL, resource, arc, link, parentChild) =>
            {
                var message = Message.CreateMessage(Taxonomy, resource, this);
                this.satisfiedMessage.Add(message);
            }, this);
        }

        /// <summary>
        /// Filled once at construction. The properties return the lists themselves, so callers see
        /// and can change the same instances.
        /// </summary>
        List<Message> unsatisfiedMessage = new List<Message>();
        public List<Message> UnsatisfiedMessage { get => unsatisfiedMessage; }
        List<Message> satisfiedMessage = new List<Message>();
        public List<Message> SatisfiedMessage { get => satisfiedMessage; }

        /// <summary>
        /// Stays error when the taxonomy links no severity to this assertion.
        /// </summary>
        AssertionUnsatisfiedSeverityEnum assertionUnsatisfiedSeverity = AssertionUnsatisfiedSeverityEnum.error;

        public AssertionUnsatisfiedSeverityEnum AssertionUnsatisfiedSeverity { get => assertionUnsatisfiedSeverity; }

        /// <summary>
        /// May stay null, and CheckTimeout then treats the evaluation as never cancelled.
        /// </summary>
        private CancellationTokenSource? cancellationToken;

        public CancellationTokenSource CancellationToken { get => cancellationToken; set => cancellationToken = value; }

        /// <summary>
        /// Starts the evaluation of the assertion: records the time limit of the formula processor and the start time.
        /// </summary>
        public virtual void EvaluateAssertion(Xpath2ExpressionEvaluator xpath2ExpressionEvaluator,
           InstanceDocument instanceDocument,
           FormulaProcessor formulaProcessor,
           Action<AssertionEvaluationResult> resultConsumer)
        {
            // A null or non-positive limit disables the timeout check.
            timeOut = formulaProcessor.TimeOut;
            startTime = DateTime.Now;
        }

        private long? timeOut;
        private DateTime startTime;
        public DateTime StartTime { get => startTime; }

        /// <summary>
        /// Example: timeOut 30 and 31 seconds elapsed since EvaluateAssertion gives
        /// XbrAssertionTimeoutException(30). The timeout is tested before cancellation, so the
        /// timeout exception wins when both apply.
        /// </summary>
        public override void CheckTimeout()
        {
            if (timeOut != null && timeOut > 0 && (DateTime.Now - startTime).TotalSeconds > (double)timeOut)
            {
                throw new XbrAssertionTimeoutException(timeOut.Value);
            }
            if ((this.CancellationToken?.IsCancellationRequested) ?? false)
            {
                throw new XbrAssertionUserCanceledException();
            }
        }
    }
}
