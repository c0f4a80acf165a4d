namespace XbrlConverter.Model
{
    /// <summary>
    /// Результат загрузки по HTTP
    /// </summary>
    internal enum DownloadFromHttpResultType
    {
        /// <summary>
        /// This enum is internal, so only code in the same assembly can use it. OK is 0 and is the
        /// default.
        /// </summary>
        OK,
        Cancel,
        CommonError
    }
}
