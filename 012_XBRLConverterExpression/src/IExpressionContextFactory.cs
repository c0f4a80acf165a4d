using System.Xml;

namespace XBRLConverter.Expression
{
  /// <summary>
  /// Builds evaluation contexts from XML nodes. Clear discards whatever state the factory has built
  /// up.
  /// </summary>
  public interface IExpressionContextFactory
  {
    /// <param name="context">Context can be contextNode, sourceNode.</param>
    IExpressionContext GetExpressionContext(XmlNode context);

    void Clear();
  }
}
