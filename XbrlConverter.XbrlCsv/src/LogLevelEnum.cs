namespace XbrlConverter.XbrlCsv
{
    /// <summary>
    /// The numeric order differs from severity order: Info is 0 and sorts below Debug.
    /// </summary>
    public enum LogLevelEnum
    {
        /// <summary>
        /// Логирование всего уровня INFO
        /// </summary>
        Info = 0,
        /// <summary>
        /// Логирование всего уровня DEBUG
        /// </summary>
        Debug = 1,
        /// <summary>
        /// Логирование всего уровня WARNING
        /// </summary>
        Warn = 2,
        /// <summary>
        /// Логирование всего уровня ERROR
        /// </summary>
        Error = 3,
        Fatal = 4
    }
}
