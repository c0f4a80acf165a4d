using System;
using System.IO;
using XbrlConverter.Services;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис доступа к конечным папкам приложения
    /// </summary>
    public class PathService : IPathService
    {
        /// <summary>
        /// Each path is built on first read from the application base directory (the app data folder
        /// from the user's application data) and then cached. The taxonomy folder is Taxonomies under
        /// the base directory. Nothing here creates the folders.
        /// </summary>
        public string TaxonomyFolderPath { get => _taxonomyFolderPath ?? (_taxonomyFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Taxonomies")); }
        public string AppDataFolderPath { get => _appDataFolderPath ?? (_appDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ConverterXbrl")); }
        public string ConfigFolderPath { get => _configFolderPath ?? (_configFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config")); }
        public string TempFolderPath { get => _tempFolderPath ?? (_tempFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp")); }
        public string LogFolderPath { get => _logFolderPath ?? (_logFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs")); }

        private string _taxonomyFolderPath = null;
        private string _configFolderPath = null;
        private string _tempFolderPath = null;
        private string _logFolderPath = null;
        private string _appDataFolderPath = null;

        /// <summary>
        /// A taxonomy of a version is kept as a folder or as a zip beside it (Taxonomies/ver or Taxonomies/ver.zip).
        /// </summary>
        public string GetPathToTaxonomy(string ver)
        {
            string folder = Path.Combine(TaxonomyFolderPath, ver);
            return Directory.Exists(folder) || !File.Exists(folder + ".zip") ? folder : folder + ".zip";
        }

        /// <summary>
        /// xsdPointEntryName is kept in the package as "Taxonomies/ver/path", relative to the application folder.
        /// </summary>
        public string GetPathToEp(string ver, string xsdPointEntryName)
        {
            string relative = xsdPointEntryName.Replace('\\', '/').TrimStart('/');
            string prefix = "Taxonomies/" + ver + "/";
            return relative.StartsWith(prefix) ? Path.Combine(GetPathToTaxonomy(ver), relative.Substring(prefix.Length)) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative);
        }
    }
}
