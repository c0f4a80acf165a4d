/*
 * Single-method contract for objects that can supply one Saxon XdmItem.
 */
using Saxon.Api;

namespace XBRLConverter.Expression
{
  public interface IGetXdmItem
  {
    XdmItem GetXdmItem();
  }
}
