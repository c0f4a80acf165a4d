/*
 * Supplies a Saxon XdmValue on request; expression variables bind through it.
 */
using Saxon.Api;

namespace XBRLConverter.Assertion.Expression {
    public interface IGetXdmValue {
        XdmValue GetXdmValue();
    }
}
