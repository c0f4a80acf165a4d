namespace XbrlConverter.Model
{
    /// <summary>
    /// Severity of a validation message.
    /// </summary>
    public enum MessageSeverityEnum
    {
        ERROR,
        WARNING,
        OK // закончился запуск валидации, можно смотреть журнал выполнения
    }
}
