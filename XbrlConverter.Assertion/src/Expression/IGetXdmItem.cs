/*
 * Supplies one Saxon XdmItem on request to whoever holds it.
 */
using Saxon.Api;

namespace XbrlConverter.Assertion.Expression
{
    public interface IGetXdmItem
    {
        XdmItem GetXdmItem();
    }
}
