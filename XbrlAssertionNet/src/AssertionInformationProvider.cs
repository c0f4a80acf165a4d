/*
 * Exposes one Xpath2ExpressionEvaluator's taxonomy, instance document node, Saxon processor and
 * expression factories as an IInformationProvider. Each property reads through to the evaluator on
 * every access, so it reflects whatever the evaluator currently holds.
 */
using Saxon.Api;
using XbrlAssertionNet.Expression;
using XbrlTaxonomyNet;
using XPath2ExpressionNet;

namespace XbrlAssertionNet;

public partial class AssertionInformationProvider(Xpath2ExpressionEvaluator expressionEvaluator) : IInformationProvider {
    public ITaxonomyXBRL Taxonomy => expressionEvaluator.TaxonomyXBRL;

    public XdmItem InstanceDocument => expressionEvaluator.InstanceDocument.XdmNode;

    public Processor Processor => expressionEvaluator.Processor;

    public IExpressionFactory ExpressionFactory => expressionEvaluator.ExpressionFactory;

    public IExpressionContextFactory ExpressionContextFactory => expressionEvaluator.ExpressionContextFactory;
}
