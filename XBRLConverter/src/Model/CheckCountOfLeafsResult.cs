/*
 * Three-valued enumeration; Ok is the first member with no initializer, so it is the default zero
 * value.
 */
namespace XBRLConverter.Model
{
    public enum CheckCountOfLeafsResult
    {
        Ok,
        Zeros,
        GreaterThanSetValue,
    }
}
