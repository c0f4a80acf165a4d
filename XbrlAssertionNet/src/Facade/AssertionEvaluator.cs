/*
 * Runs XBRL assertions from a taxonomy against one instance file and hands each result to a
 * caller-supplied consumer. The nested builder collects the optional settings: timeout, thread
 * count, assertion filter, cancellation source, the four evaluation callbacks and parameter
 * values. Build copies these into the evaluator's properties. Each Evaluate call creates a new
 * FormulaProcessor, passes it those settings, and then calls EvaluateAssertions with the instance
 * file, filter and consumer. Settings that are never set keep their default of 0 or null and are
 * passed on unchanged.
 */
using System.Runtime.CompilerServices;
using System.Xml;
using XbrlTaxonomyNet;
using XPath2ExpressionNet;
using XbrlAssertionNet.Log;

namespace XbrlAssertionNet.Facade;

public class AssertionEvaluator {
    /// <summary>
    /// Fluent builder: each With method stores one value and returns the same builder so calls can
    /// be chained; no value is checked here.
    /// </summary>
    public class AssertionEvaluatorBuilder {
        private readonly ITaxonomyXBRL taxonomyXBRL;
        private readonly string instanceFileName;
        /// <summary>
        /// Stays 0 when WithTimeout is never called, and 0 is passed on as it is.
        /// </summary>
        private long timeOut;
        private int numberOfThreads;
        private Func<VariableSetAssertion, bool> assertionFilter;
        private Action<IList<VariableSetAssertion>> beforeStartAssertionsEvaluationAction;
        private Action<FormulaProcessor> afterFinishAssertionsEvaluationAction;
        private Action<VariableSetAssertion> beforeAssertionEvaluationAction;
        private Action<VariableSetAssertion> afterAssertionEvaluationAction;
        private CancellationTokenSource cancellationToken;
        private IDictionary<XmlQualifiedName, XPath2Value> parameterValues;

        /// <summary>
        /// The taxonomy and the instance file name are the only inputs the builder needs;
        /// everything else is optional.
        /// </summary>
        public AssertionEvaluatorBuilder(ITaxonomyXBRL taxonomyXBRL,
            string instanceFileName) {
            this.taxonomyXBRL = taxonomyXBRL;
            this.instanceFileName = instanceFileName;
        }
        
        public AssertionEvaluatorBuilder WithTimeout(long value) {
            this.timeOut = value;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithNumberOfThreads(int value) {
            this.numberOfThreads = value;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithAssertionFilter(Func<VariableSetAssertion, bool> assertionFilter) {
            this.assertionFilter = assertionFilter;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithCancellationToken(CancellationTokenSource cancellationToken) {
            this.cancellationToken = cancellationToken;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithBeforeStartAssertionsEvaluationAction(Action<IList<VariableSetAssertion>> action) {
            this.beforeStartAssertionsEvaluationAction = action;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithAfterFinishAssertionsEvaluationAction(Action<FormulaProcessor> action) {
            this.afterFinishAssertionsEvaluationAction = action;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithBeforeAssertionEvaluationAction(Action<VariableSetAssertion> action) {
            this.beforeAssertionEvaluationAction = action;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithAfterAssertionEvaluationAction(Action<VariableSetAssertion> action) {
            this.afterAssertionEvaluationAction = action;
            return this;
        }
        
        public AssertionEvaluatorBuilder WithParameterValues(IDictionary<XmlQualifiedName, XPath2Value> value) {
            this.parameterValues = value;
            return this;
        }
        
        /// <summary>
        /// Builds a new evaluator from the builder's current values, so later With calls do not
        /// change an evaluator that is already built. Reference values such as the parameter
        /// dictionary and the callbacks are assigned, not duplicated, so both objects share them.
        /// </summary>
        public AssertionEvaluator Build() {
            return new AssertionEvaluator(taxonomyXBRL, instanceFileName) {
                Timeout = timeOut,
                NumberOfTreads = numberOfThreads,
                AssertionFilter = assertionFilter,
                CancellationToken = cancellationToken,
                BeforeAssertionEvaluationAction = beforeAssertionEvaluationAction,
                AfterAssertionEvaluationAction = afterAssertionEvaluationAction,
                BeforeStartAssertionsEvaluationAction = beforeStartAssertionsEvaluationAction,
                AfterFinishAssertionsEvaluationAction = afterFinishAssertionsEvaluationAction,
                ParameterValues = parameterValues
            };
        }
        
        /// <summary>
        /// Convenience form: builds a throwaway evaluator and runs it at once.
        /// </summary>
        public void Evaluate(Action<AssertionEvaluationResult> assertionResultConsumer) {
            Build().Evaluate(assertionResultConsumer);
        }
    }


    private readonly ITaxonomyXBRL taxonomyXBRL;
    private readonly string instanceFileName;
    private long timeOut;
    private int numberOfThreads;
    private Func<VariableSetAssertion, bool> assertionFilter;
    private Action<IList<VariableSetAssertion>> beforeStartAssertionsEvaluationAction;
    private Action<FormulaProcessor> afterFinishAssertionsEvaluationAction;
    private Action<VariableSetAssertion> beforeAssertionEvaluationAction;
    private Action<VariableSetAssertion> afterAssertionEvaluationAction;
    private CancellationTokenSource cancellationToken;
    private IDictionary<XmlQualifiedName, XPath2Value> parameterValues;

    public AssertionEvaluator(ITaxonomyXBRL taxonomyXBRL, string instanceFileName) {
        this.taxonomyXBRL = taxonomyXBRL;
        this.instanceFileName = instanceFileName;
    }

    /// <summary>
    /// Loads the taxonomy entry point itself before storing it, so any exception from LoadEP leaves
    /// the constructor and no evaluator is created.
    /// </summary>
    public AssertionEvaluator(string pathToTaxonomy, string entryPointHref, string instanceFileName) {
        ITaxonomyXBRL taxonomyXBRL = new TaxonomyXBRL();
        taxonomyXBRL.LoadEP(pathToTaxonomy, entryPointHref);
        this.taxonomyXBRL = taxonomyXBRL;
        this.instanceFileName = instanceFileName;
    }

    public long Timeout {
        get => timeOut;
        set => timeOut = value;
    }

    public int NumberOfTreads {
        get => numberOfThreads;
        set => numberOfThreads = value;
    }

    /// <summary>
    /// Method form of the NumberOfTreads setter; it writes the same field.
    /// </summary>
    public void setNumberOfTreads(int value) => numberOfThreads = value;
    
    public Func<VariableSetAssertion, bool> AssertionFilter {
        get => assertionFilter;
        set => assertionFilter = value;
    }

    /// <summary>
    /// Holds the source rather than a token, and is handed unchanged to the FormulaProcessor.
    /// </summary>
    public CancellationTokenSource CancellationToken {
        get => cancellationToken;
        set => cancellationToken = value;
    }

    public Action<IList<VariableSetAssertion>> BeforeStartAssertionsEvaluationAction {
        get => beforeStartAssertionsEvaluationAction;
        set => beforeStartAssertionsEvaluationAction = value;
    }

    public Action<FormulaProcessor> AfterFinishAssertionsEvaluationAction {
        get => afterFinishAssertionsEvaluationAction;
        set => afterFinishAssertionsEvaluationAction = value;
    }

    public Action<VariableSetAssertion> BeforeAssertionEvaluationAction {
        get => beforeAssertionEvaluationAction;
        set => beforeAssertionEvaluationAction = value;
    }

    public Action<VariableSetAssertion> AfterAssertionEvaluationAction {
        get => afterAssertionEvaluationAction;
        set => afterAssertionEvaluationAction = value;
    }

    public IDictionary<XmlQualifiedName, XPath2Value> ParameterValues {
        get => parameterValues;
        set => parameterValues = value;
    }

    /// <summary>
    /// Synchronized on an instance method locks on this evaluator, so concurrent Evaluate calls on
    /// one object run one after another, while separate evaluators are not blocked by each other.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Evaluate(Action<AssertionEvaluationResult> assertionResultConsumer) {
        // A fresh processor per call means no processor state carries over between evaluations.
        // The thread count goes into the constructor, while the other settings are set as
        // properties.
        FormulaProcessor formulaProcessor = new FormulaProcessor(taxonomyXBRL, numberOfThreads) {
            BeforeStartAssertionsEvaluationAction = BeforeStartAssertionsEvaluationAction,
            AfterFinishAssertionsEvaluationAction = AfterFinishAssertionsEvaluationAction,
            BeforeAssertionEvaluationAction = BeforeAssertionEvaluationAction,
            AfterAssertionEvaluationAction = AfterAssertionEvaluationAction,
            CancellationToken = CancellationToken,
            ParameterValues = ParameterValues,
            TimeOut = timeOut
        };
        // The assertion filter is not stored on the processor and is passed with the call instead.
        // Results arrive only through the consumer.
        formulaProcessor.EvaluateAssertions(instanceFileName, assertionFilter, assertionResultConsumer);
    }
    
    /// <summary>
    /// Entry point for fluent setup, for example Create(taxonomy,
    /// file).WithTimeout(t).Evaluate(consumer).
    /// </summary>
    public static AssertionEvaluatorBuilder Create(ITaxonomyXBRL taxonomyXBRL, string instanceFileName) {
        return new AssertionEvaluatorBuilder(taxonomyXBRL, instanceFileName);
    }
}
