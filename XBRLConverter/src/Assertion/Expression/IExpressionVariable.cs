/*
 * A named value to bind into an expression, flagged whether to bind as a sequence.
 */
namespace XBRLConverter.Assertion.Expression {
    public interface IExpressionVariable : IGetXdmValue {
        string Name { get; set; }
        bool BindAsSequence { get; set; }
    }
}
