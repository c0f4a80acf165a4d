using System;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Представление журнала загрузки csv-файла
    /// </summary>
    public interface ICsvReaderLog
    {
        /// <summary>
        /// Регистрация ошибки во время загрузки
        /// </summary>
        /// <param name="Message">Сообщение об ошибке</param>
        /// <param name="sourceRelation">Информации об исходнике данных, где произошла ошибка</param>
        /// <param name="exception">Информация об исключении, если возникло</param>
        void RegisterError(string Message, CsvReaderSourceRelation sourceRelation, Exception exception = null);
    }
}
