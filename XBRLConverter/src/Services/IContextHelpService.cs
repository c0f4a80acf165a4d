namespace XBRLConverter.Services
{
    /// <summary>
    /// Сервис для отображения контекстной справки
    /// </summary>
    public interface IContextHelpService
    {
        /// <summary>
        /// key is optional; null leaves the choice of help page to the implementation.
        /// </summary>
        void ShowHelp(string key = null);
    }
}
