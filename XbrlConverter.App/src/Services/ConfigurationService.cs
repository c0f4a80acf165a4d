/*
 * Reads settings from the application's appsettings.json, layered with an optional user file of
 * the same name in the app-data folder, and keeps a separate dictionary of user values that Save
 * writes back to that user file. The constructor does the setup: it creates the folder, builds the
 * layered configuration and loads the dictionary. Reads go through the built configuration, while
 * SetConfigurationValue changes only the dictionary. A new value therefore shows up in
 * GetConfigurationValue only after Save writes the file and the reload-on-change setting picks it
 * up.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using System.Diagnostics.CodeAnalysis;

namespace XbrlConverter.Services
{
    public class ConfigurationService : IConfigurationService
    {
        private const string appSettingsFileName = "appsettings.json";
        /// <summary>
        /// Holds only the file name until the constructor combines it with the app-data folder.
        /// </summary>
        private string userSettingsFilePath = "appsettings.json";
        private string userConfigDir;
        private IPathService pathService;
        private Dictionary<string, object> userAppSettings = new Dictionary<string, object>();
        IConfigurationBuilder builder;
        IConfigurationRoot config;
        
        public ConfigurationService(IPathService pathService)
        {
            this.pathService = pathService;
            this.userConfigDir = pathService.AppDataFolderPath;
            if (!Directory.Exists(userConfigDir))
            {
                Directory.CreateDirectory(userConfigDir);
            }
            this.userSettingsFilePath = Path.Combine(userConfigDir, userSettingsFilePath);

            // The user file is added last, so its keys override the same keys in the base file;
            // the base file must exist, the user file may be missing, and both reload when changed
            // on disk.
            builder = new ConfigurationBuilder().AddJsonFile(appSettingsFileName, false, true)
                            .AddJsonFile(userSettingsFilePath, true, true);
            config = builder.Build();
            LoadUserSettings();
        }
        
        public T GetConfigurationValue<T>(string name, T defaultValue)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            return config.GetValue<T>(name, defaultValue);
        }

        public T GetConfigurationValue<T>(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            return config.GetValue<T>(name);
        }

        public void LoadUserSettings()
        {
            // A missing file, or one whose JSON is null, yields an empty dictionary; malformed
            // JSON throws from the deserializer.
            userAppSettings = File.Exists(userSettingsFilePath) ? 
                (JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(userSettingsFilePath)) 
                ?? new Dictionary<string, object>())
                : new Dictionary<string, object>();
        }

        public void Save()
        {
            // Overwrites the user file with the whole dictionary as JSON.
            var json = JsonConvert.SerializeObject(userAppSettings);
            File.WriteAllText(userSettingsFilePath, json);
        }

        public void SetConfigurationValue<T>(string name, T value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Adds a new key or replaces the value of an existing one; nothing reaches disk or the
            // configuration until Save.
            if (userAppSettings.TryGetValue(name, out _))
            {
                userAppSettings[name] = value;
            }
            else
            {
                userAppSettings.Add(name, value);
            }
        }
    }
}
