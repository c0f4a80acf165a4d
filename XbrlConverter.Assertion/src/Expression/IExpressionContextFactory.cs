/*
 * Builds an expression context from an XML element; Clear resets the factory.
 */
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Expression
{
    public interface IExpressionContextFactory
    {
        IExpressionContext GetExpressionContext(XElement context);

        void Clear();
    }
}
