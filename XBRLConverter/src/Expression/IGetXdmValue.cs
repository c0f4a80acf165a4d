/*
 * Single-method contract for objects that can supply a Saxon XdmValue.
 */
using Saxon.Api;

namespace XBRLConverter.Expression
{
  public interface IGetXdmValue
  {
    XdmValue GetXdmValue();
  }
}
