namespace XBRLConverter.Services
{
    /// <summary>
    /// Предоставляет доступ к папкам приложения
    /// </summary>
    public interface IPathService
    {
        /// <summary>
        /// Root folders of the application, one per purpose: taxonomies, configuration, temporary
        /// files and logs.
        /// </summary>
        string TaxonomyFolderPath { get; }
        string ConfigFolderPath { get; }
        string TempFolderPath { get; }
        string LogFolderPath { get; }
    }
}
