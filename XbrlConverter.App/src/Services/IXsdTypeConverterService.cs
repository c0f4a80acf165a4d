namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис конвертации и контроля валидности введенных данных
    /// в соответсвии с введенным типом данных 
    /// </summary>
    public interface IXsdTypeConverterService
    {
        /// <summary>
        /// Проверяет можно ли данное значение распарсить к указанному типу
        /// </summary>
        bool TryValidate(TaxonomyReader.XsdType type, string inValue);
    }
}
