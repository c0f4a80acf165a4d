namespace XbrlConverter.Model
{
    /// <summary>
    /// Ошибка при установке единица измерения для факта в таблице
    /// </summary>
    public interface IDecimalsUnitsError
    {
        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        string Message { get; }
    }

    /// <summary>
    /// Регистратор ошибок
    /// </summary>
    public interface IDecimalsUnitsErrorManager
    {
        /// <summary>
        /// Зарегистрировать ошибку
        /// </summary>
        /// <param name="error">Ошибка</param>
        void ReportError(IDecimalsUnitsError error);
    }

    /// <summary>
    /// Установщик точности и единиц измерения для факта
    /// </summary>
    public interface IDecimalsUnitsManager
    {
        /// <summary>
        /// Изменение точности и единиц измерения для факта
        /// </summary>
        /// <param name="parameters">Параметры для установки точности и единиц измерения</param>
        void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters);
        
    }
}
