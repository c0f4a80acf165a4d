/*
 * Exposes a Saxon Processor through one read-only property for shared use.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Expression
{
    public interface IProcessor
    {
        Processor Processor { get; }
    }
}
