using System;
using System.IO;
using XBRLConverter.Services;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Сервис доступа к конечным папкам приложения
    /// </summary>
    public class PathService : IPathService
    {
        /// <summary>
        /// Each path is built on first read from the application base directory and then cached.
        /// The taxonomy folder is the base directory itself. Nothing here creates the folders.
        /// </summary>
        public string TaxonomyFolderPath { get => _taxonomyFolderPath ?? (_taxonomyFolderPath = AppDomain.CurrentDomain.BaseDirectory); }
        public string ConfigFolderPath { get => _configFolderPath ?? (_configFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config")); }
        public string TempFolderPath { get => _tempFolderPath ?? (_tempFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp")); }
        public string LogFolderPath { get => _logFolderPath ?? (_logFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs")); }

        private string _taxonomyFolderPath = null;
        private string _configFolderPath = null;
        private string _tempFolderPath = null;
        private string _logFolderPath = null;
    }
}
