/*
 * Contract that turns expression text into IExpression objects, with a settable namespace manager
 * and Clear.
 */
namespace XBRLConverter.Expression
{
  using System.Xml;

  public interface IExpressionFactory
  {
    XmlNamespaceManager Namespaces { get; set; }

    IExpression GetExpression(string expression);

    void Clear();
  }
}
