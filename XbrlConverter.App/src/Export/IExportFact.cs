using System.Collections.Generic;
using XbrlConverter.Export;

namespace XbrlConverter.Export
{

    /// <summary>
    /// Представляет собой результат фактов
    /// </summary>
    public interface IExportFact
    {
        /// <summary>
        /// Тип формата значения факта
        /// </summary>
        string FormatType { get; }

        /// <summary>
        /// Форматированное значение факта
        /// </summary>
        string FormatValue { get; }

        /// <summary>
        /// Код валюты для денежных показателей
        /// </summary>
        string Unit { get; }

        /// <summary>
        /// Тип данных факта
        /// </summary>
        ExportFactElTypeEnum ElType { get; }

        /// <summary>
        /// Коллекция элементов-доменов, если тип - перечислимый
        /// </summary>
        Dictionary<string, string> EnumItems { get; }

        /// <summary>
        /// Значение факта
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Дополнительное/альтернативное значение/сообщение, связанное с фактом
        /// Например, QName факта
        /// </summary>
        string AdditionalValue { get; }

        /// <summary>
        /// Предыдущие значения для фактов, зависящих от дат из секции 5
        /// </summary>
        IList<string> PastValues { get; }

        /// <summary>
        /// Значения для фактов, зависящих от правил из секции 6
        /// </summary>
        IList<string> Values { get; }
    }
}
