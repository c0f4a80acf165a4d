using System.Collections.Generic;

namespace XBRLConverter.Export
{

    /// <summary>
    /// Представляет факт для отображения в Расширенном результате как значение для правила
    /// или факта, зависящего от даты
    /// </summary>
    public interface IExportFactValue
    {
        /// <summary>
        /// Значения для фактов, зависящих от правил
        /// </summary>
        IList<string> Values { get; }
    }
}
