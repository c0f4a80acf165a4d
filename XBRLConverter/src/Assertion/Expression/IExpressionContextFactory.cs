/*
 * Contract for getting an expression context for an XElement, plus a Clear reset.
 */
using System.Xml.Linq;

namespace XBRLConverter.Assertion.Expression {
    public interface IExpressionContextFactory {
        IExpressionContext GetExpressionContext(XElement context);
        void Clear();
    }
}
