namespace XbrlConverter.Services
{
    /// <summary>
    /// Уровни детализации сообщений
    /// </summary>
    public enum LogLevelEnum
    {
        /// <summary>
        /// Info is listed before Debug, so ordering by value does not follow severity.
        /// </summary>
        Info,
        Debug,
        Warn,
        Error,
        Fatal
    }
}
