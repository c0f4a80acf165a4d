namespace XBRLConverter.Model
{
    /// <summary>
    /// Роли отчета об обработке
    /// </summary>
    public enum MessageRoleEnum
    {
        /// <summary>
        /// Стандартный отчет об обработке
        /// </summary>
        message,
        /// <summary>
        /// Детальный отчет об обработке
        /// </summary>
        verboseMessage, 	
        /// <summary>
        /// Краткий отчет об обработке
        /// </summary>
        terseMessage
    }
}
