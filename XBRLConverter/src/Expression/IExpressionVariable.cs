/*
 * A named XPath variable whose value comes from GetXdmValue, with a per-variable BindAsSequence
 * flag.
 */
namespace XBRLConverter.Expression
{
  using System.Xml;

  public interface IExpressionVariable: IGetXdmValue
  {
    XmlQualifiedName Name { get; set; }

    bool BindAsSequence { get; set; }
  }
}
