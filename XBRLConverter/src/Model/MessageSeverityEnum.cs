namespace XBRLConverter.Model
{
    /// <summary>
    /// Уровень сообщения отчета об обработке
    /// </summary>
    public enum MessageSeverityEnum
    {
        /// <summary>
        /// ERROR is 0 and is the default, so an unset severity reads as ERROR. Values rise from
        /// ERROR (0) to OK (2).
        /// </summary>
        ERROR,
        WARNING,
        OK
    }
}
