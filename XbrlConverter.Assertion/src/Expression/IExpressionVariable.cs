/*
 * A named variable yielding an XdmValue, with a switch for binding it as a sequence.
 */
namespace XbrlConverter.Assertion.Expression
{
    public interface IExpressionVariable : IGetXdmValue
    {
        string Name { get; set; }
        bool BindAsSequence { get; set; }
    }
}
