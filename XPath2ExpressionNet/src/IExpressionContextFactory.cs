/*
 * Builds IExpressionContext objects from either a System.Xml node or a Saxon XdmItem, alongside a
 * parameterless Clear.
 */
using System.Xml;

namespace XPath2ExpressionNet
{
  public interface IExpressionContextFactory
  {
    /// <param name="context">Context can be contextNode, sourceNode.</param>
    IExpressionContext GetExpressionContext(XmlNode context);

    IExpressionContext GetExpressionContext(Saxon.Api.XdmItem context);

    void Clear();
  }
}
