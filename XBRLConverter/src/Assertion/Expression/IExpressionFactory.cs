/*
 * Contract for turning expression text into IExpression objects under a shared prefix map.
 */
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Expression {
    public interface IExpressionFactory {
        Dictionary<string, string> Namespaces { get; set; }

        IExpression GetExpression(string expression);
        void Clear();
    }
}
