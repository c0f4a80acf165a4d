/*
 * Checks and converts values against an XsdType; each method returns a bool for success, and the
 * first two also return their result in an out parameter.
 */
using TaxonomyReader;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Сервис для преобразования типов данных
    /// </summary>
    public interface IXsdTypeConverterService
    {
        bool TryValidateAndSerialize(XsdType type, object inValue, out string outValue);
        bool TryGet(XsdType type, object inValue, out object returnValue);
        bool TryValidate(XsdType type, object inValue);
    }
}
