/*
 * Supplies a Saxon XdmValue on request; IExpressionVariable builds on it.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Expression
{
    public interface IGetXdmValue
    {
        XdmValue GetXdmValue();
    }
}
