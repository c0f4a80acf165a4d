/*
 * Contract for an evaluable expression: report its variable names, bind variables, and evaluate
 * against a context, either as a raw XdmValue or converted to T.
 */
using Saxon.Api;
using System.Collections.Generic;

namespace XBRLConverter.Assertion.Expression {
    public interface IExpression {
        bool HasVariables { get; }

        List<string> GetExpressionVariableNames();
        void BindVariables(List<IExpressionVariable> expressionVariables);
        XdmValue EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);
        T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);
    }
}
