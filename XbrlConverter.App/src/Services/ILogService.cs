using System;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Интерфейс сервиса логирования
    /// Сделано с учетом перспективы будущих изменений в применяемой библиотеке логирования
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Debug is the default level.
        /// </summary>
        void Write(object message, LogLevelEnum level = LogLevelEnum.Debug, Exception exception = null);
    }
}
