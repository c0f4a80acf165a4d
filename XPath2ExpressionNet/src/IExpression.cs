/*
 * Contract for an XPath expression that reports its variable names, accepts bound variables and
 * evaluates against a context, returning XPath2Value or T; passing variables at evaluation is
 * optional.
 */
namespace XPath2ExpressionNet
{
  using System.Collections.Generic;
  using System.Xml;

  public interface IExpression
  {
    bool HasVariables { get; }

    List<XmlQualifiedName> GetExpressionVariableNames();

    void BindVariables(List<IExpressionVariable> expressionVariables);

    XPath2Value EvaluateExpression(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);

    T EvaluateExpression<T>(IExpressionContext context, List<IExpressionVariable> expressionVariables = null);
  }
}
