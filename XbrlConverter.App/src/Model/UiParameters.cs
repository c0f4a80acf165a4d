namespace XbrlConverter.Model
{
    /// <summary>
    /// Представление параметра типа строка и даты
    /// </summary>
    public interface IParameterValue
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Значение параметра для пользователя
        /// </summary>
        string UiValue { get; set; }

        /// <summary>
        /// Изменилось ли значения
        /// </summary>
        bool IsChanged { get; }

        /// <summary>
        /// Является ли обязательным
        /// </summary>
        bool Required { get; set; }

        /// <summary>
        /// Метод перерасчета значений после изменения
        /// </summary>
        IRecalcValues Recalc { get; set; }
    }

    /// <summary>
    /// Интерфейс для перерасчета значений параметра
    /// </summary>
    public interface IRecalcValues
    {
        /// <summary>
        /// Перерасчитать значения
        /// </summary>
        /// <param name="param">Параметр отчёта с датой</param>
        void RecalcValues(ParameterDateValue param);
    }
}
