/*
 * Exposes a Saxon Processor through a read-only property, for types that share one processor.
 */
using Saxon.Api;

namespace XBRLConverter.Expression
{
  public interface IProcessor
  {
    Processor Processor { get; }
  }
}
