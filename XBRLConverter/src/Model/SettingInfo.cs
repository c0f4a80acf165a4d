/*
 * Exposes three settings as properties that read and write the configuration service on every
 * access, with no local copy. Each property uses its own name as the configuration key.
 */
using CommonServiceLocator;
using System;
using XBRLConverter.Services;

namespace XBRLConverter.Model
{
    public class SettingInfo
    {
        /// <summary>
        /// Resolved when a SettingInfo is created, so the service locator must already be
        /// configured.
        /// </summary>
        IConfigurationService _config = ServiceLocator.Current.GetInstance<IConfigurationService>();

        public String LastFolderPacketPath 
        { 
            get => _config.GetConfigurationValue<String>("LastFolderPacketPath"); 
            set => _config.SetConfigurationValue("LastFolderPacketPath", value); 
        }
        public string OgrnValue
        {
            get => _config.GetConfigurationValue<String>("OgrnValue");
            set => _config.SetConfigurationValue("OgrnValue", value);
        }
        public bool IsSaveOGRN
        {
            get => _config.GetConfigurationValue<Boolean>("IsSaveOGRN");
            set => _config.SetConfigurationValue("IsSaveOGRN", value);
        }

    }
}
