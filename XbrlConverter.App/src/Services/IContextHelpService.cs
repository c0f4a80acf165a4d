namespace XbrlConverter.Services
{
    /// <summary>
    /// Интерфейс запроса справки для контекста
    /// </summary>
    public interface IContextHelpService
    {
        /// <summary>
        /// A null key shows the general help page.
        /// </summary>
        void ShowHelp(string key = null);
    }
}
