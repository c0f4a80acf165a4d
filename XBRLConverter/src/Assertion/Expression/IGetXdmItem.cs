/*
 * Supplies a single Saxon XdmItem on request.
 */
using Saxon.Api;

namespace XBRLConverter.Assertion.Expression {
    public interface IGetXdmItem {
        XdmItem GetXdmItem();
    }
}
