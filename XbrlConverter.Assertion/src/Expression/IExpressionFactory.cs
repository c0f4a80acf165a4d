/*
 * Creates expressions from text and an optional base URI, sharing one prefix-to-namespace map;
 * Clear resets the factory.
 */
using System.Collections.Generic;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Expression
{
    public interface IExpressionFactory
    {
        Dictionary<string, string> Namespaces { get; set; }

        IExpression GetExpression(string expression, string baseUri = "");

        void Clear();
    }
}
