/*
 * Pairs a download outcome type with a message string.
 */
namespace XbrlConverter.Model
{
    internal struct DownloadFromHttpResult
    {
        internal DownloadFromHttpResultType Result { get; set; }
        internal string Message { get; set; }
    }
}
