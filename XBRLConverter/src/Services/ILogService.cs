using System;

namespace XBRLConverter.Services
{
    /// <summary>
    /// describes behaviour of log writers
    /// </summary>
    public enum LogLevelEnum
    {
        /// <summary>
        /// Конфигурация приложения
        /// Все возможные предупреждения
        /// Ошибки которые перехватывает приложение
        /// Ошибки которые нельзя предугадать и перехватить
        /// </summary>
        Info = 0,
        /// <summary>
        /// Out of memory
        /// стек операции, которая привела к ошибке
        /// </summary>
        Debug,
        /// <summary>
        /// Все возможные предупреждения
        /// Ошибки которые перехватывает приложение
        /// Ошибки которые нельзя предугадать
        /// </summary>
        Warn,
        /// <summary>
        /// Ошибки которые перехватывает приложение
        /// Ошибки которые нельзя предугадать
        /// </summary>
        Error,
        /// <summary>
        /// Ошибки которые нельзя предугадать
        /// </summary>
        Fatal,
    }

    /// <summary>
    /// The numeric order here is Info, Debug, Warn, Error, Fatal, so any comparison by enum value
    /// follows this order rather than the usual debug-below-info ranking.
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Without a level the message is logged as Debug; exception is optional and may be null.
        /// </summary>
        void Write(object message, LogLevelEnum level = LogLevelEnum.Debug, Exception exception = null);
    }
}
