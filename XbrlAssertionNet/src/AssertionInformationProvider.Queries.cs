using XbrlTaxonomyNet;
using XPath2ExpressionNet;

namespace XbrlAssertionNet;

public partial class AssertionInformationProvider {
    /// <summary>
    /// Evaluates the expression against the report being checked, as InformationProvider does
    /// against its empty instance.
    /// </summary>
    public string EvaluateExpression(string expression) {
        return ExpressionFactory.GetExpression(expression, "")
            .EvaluateExpression<string>(ExpressionContextFactory.GetExpressionContext(InstanceDocument), new List<IExpressionVariable>());
    }

    /// <summary>
    /// Open aspect values come from the taxonomy alone, so the taxonomy's provider lists them.
    /// </summary>
    public List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode) {
        return new InformationProvider { Taxonomy = Taxonomy }.GetOpenAspects(aspectName, parentNode);
    }
}
