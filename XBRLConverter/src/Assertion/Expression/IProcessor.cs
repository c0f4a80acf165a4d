/*
 * Exposes the Saxon Processor used to compile and run XPath.
 */
using Saxon.Api;

namespace XBRLConverter.Assertion.Expression {
    public interface IProcessor {
        Processor Processor { get; }
    }
}
