namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис получения и установки путей к папкам и ресурсам
    /// </summary>
    public interface IPathService
    {
        /// <summary>
        /// Папка хранения настроек программы
        /// </summary>
        string AppDataFolderPath { get; }

        /// <summary>
        /// Папка хранения таксономий
        /// </summary>
        string TaxonomyFolderPath { get; }

        /// <summary>
        /// Папка хранения конфигураций
        /// </summary>
        string ConfigFolderPath { get; }

        /// <summary>
        /// Папка для временных файлов
        /// </summary>
        string TempFolderPath { get; }

        /// <summary>
        /// Папка для файлов протокола
        /// </summary>
        string LogFolderPath { get; }

        /// <summary>
        /// Получить путь до таксономии
        /// </summary>
        /// <param name="ver">Год версии таксономии</param>
        string GetPathToTaxonomy(string ver);

        /// <summary>
        /// Path to an entry point schema of a given taxonomy year.
        /// </summary>
        string GetPathToEp(string ver, string xsdPointEntryName);

    }
}
