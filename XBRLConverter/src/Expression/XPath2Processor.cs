/*
 * Holds the one Saxon processor shared by this code. The processor is created lazily the first
 * time Instance is read. XPath2ExpressionContextFactory falls back to it when no processor has
 * been assigned, and XPath2Value builds its boolean compiler from it. Every extension function is
 * registered in the private constructor, before Instance first returns. Any compiler created from
 * this processor can therefore call them. A different Processor passed straight to
 * XPath2Expression does not have them.
 */
using Saxon.Api;
using XBRLConverter.Expression.Functions;

namespace XBRLConverter.Expression
{
    public class XPath2Processor : IProcessor
    {
        private static XPath2Processor _instance;

        private Processor _processor;

        public static XPath2Processor Instance
        {
            get
            {
                if (_instance == null) _instance = new XPath2Processor();
                return _instance;
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to get this processor, and
        /// registration runs exactly once for each new instance.
        /// </summary>
        private XPath2Processor()
        {
            _processor = new Processor();
            RegisterExtensionFunctions(_processor);
        }

        public Processor Processor
        {
            // Callers receive the same Processor object each time. Anything registered on it is
            // visible to all of them.
            get { return _processor; }
        }

        /// <summary>
        /// Each function object is registered on the given processor by a call to
        /// RegisterExtensionFunction. The calls are grouped by blank lines. All of them run inside
        /// the constructor, before any compiler is created from this processor.
        /// </summary>
        protected void RegisterExtensionFunctions(Processor processor)
        {
            processor.RegisterExtensionFunction(new PrecisionXfi());
            processor.RegisterExtensionFunction(new ContextXfi());
            processor.RegisterExtensionFunction(new UnitXfi());
            processor.RegisterExtensionFunction(new UnitNumeratorXfi());
            processor.RegisterExtensionFunction(new UnitDenominatorXfi());
            processor.RegisterExtensionFunction(new MeasureNameXfi());

            processor.RegisterExtensionFunction(new PeriodXfi());
            processor.RegisterExtensionFunction(new ContextPeriodXfi());
            processor.RegisterExtensionFunction(new IsStartEndPeriodXfi());
            processor.RegisterExtensionFunction(new IsForeverPeriodXfi());
            processor.RegisterExtensionFunction(new IsDurationPeriodXfi());
            processor.RegisterExtensionFunction(new IsInstantPeriodXfi());
            processor.RegisterExtensionFunction(new PeriodStartXfi());
            processor.RegisterExtensionFunction(new PeriodEndXfi());
            processor.RegisterExtensionFunction(new PeriodInstantXfi());

            processor.RegisterExtensionFunction(new EntityXfi());
            processor.RegisterExtensionFunction(new ContextEntityXfi());
            processor.RegisterExtensionFunction(new IdentifierXfi());
            processor.RegisterExtensionFunction(new ContextIdentifierXfi());
            processor.RegisterExtensionFunction(new EntityIdentifierXfi());
            processor.RegisterExtensionFunction(new IdentifierValueXfi());
            processor.RegisterExtensionFunction(new IdentifierSchemeXfi());

            processor.RegisterExtensionFunction(new EntitySegmentXfi());
            processor.RegisterExtensionFunction(new ContextSegmentXfi());

            processor.RegisterExtensionFunction(new ContextScenarioXfi());

            processor.RegisterExtensionFunction(new ItemsInInstanceXfi());
            processor.RegisterExtensionFunction(new TuplesInInstanceXfi());
            processor.RegisterExtensionFunction(new ItemsInTupleXfi());
            processor.RegisterExtensionFunction(new TuplesInTupleXfi());

            processor.RegisterExtensionFunction(new IdenticalNodesXfi());
            processor.RegisterExtensionFunction(new SEqualXfi());
            processor.RegisterExtensionFunction(new UEqualXfi());
            processor.RegisterExtensionFunction(new FactExplicitDimensionValueXfi());
            processor.RegisterExtensionFunction(new FactDimensionSequal2Xfi());
        }
    }
}
