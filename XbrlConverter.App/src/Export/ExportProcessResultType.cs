namespace XbrlConverter.Export
{
    /// <summary>
    /// Результат работы экспорта
    /// </summary>
    public enum ExportProcessResultType
    {
        /// <summary>
        /// Ok is 0, so a result that was never assigned reads as Ok.
        /// </summary>
        Ok,
        Error,
        RowIndexChanged,
        Cancel,
        NotInProgress
    }
}
