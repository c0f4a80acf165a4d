/*
 * Four-valued enumeration; AllOk is listed first, so it is also the default zero value.
 */
namespace XBRLConverter.Model
{
    public enum TypeErrorLoad
    {
        AllOk,
        Problem,
        CancelError,
        CancelUser
    }
}
