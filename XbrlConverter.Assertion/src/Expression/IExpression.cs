/*
 * Contract for a parsed expression whose variable names can be listed, bound to values, then
 * evaluated against a context into an XdmValue or typed result.
 */
using Saxon.Api;
using System.Collections.Generic;

namespace XbrlConverter.Assertion.Expression
{
    public interface IExpression
    {
        bool HasVariables { get; }
        List<string> GetExpressionVariableNames();
        void BindVariables(List<IExpressionVariable> expressionVariables);
        XdmValue EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);
        T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);
    }
}
