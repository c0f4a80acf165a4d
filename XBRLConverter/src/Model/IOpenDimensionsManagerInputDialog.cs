namespace XBRLConverter.Model
{
    /// <summary>
    /// Диалог для запроса значения открытого измерения
    /// </summary>
    public interface IOpenDimensionsManagerInputDialog
    {
        /// <summary>
        /// Запросить входное значение
        /// </summary>
        /// <returns>Введенное значение</returns>
        string ShowDialog();

        /// <summary>
        /// Введенное значение
        /// </summary>
        string Value { get; }
    }
}
