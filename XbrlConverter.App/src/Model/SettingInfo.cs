/*
 * Exposes three user settings as properties that read and write straight through to the
 * configuration service, using the property names as keys. Nothing is cached here, so each get
 * asks the service again and each set goes to it at once.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    public class SettingInfo
    {
        /// <summary>
        /// Resolved from the Ioc container when the object is created and used by every property.
        /// </summary>
        private IConfigurationService _config = Ioc.Default.GetService<IConfigurationService>();
        public string LastFolderPacketPath
        {
            get { return this._config.GetConfigurationValue<string>("LastFolderPacketPath"); }
            set { this._config.SetConfigurationValue<string>("LastFolderPacketPath", value); }
        }
        public string OgrnValue
        {
            get { return this._config.GetConfigurationValue<string>("OgrnValue"); }
            set { this._config.SetConfigurationValue<string>("OgrnValue", value); }

        }
        public bool IsSaveOGRN
        {
            get { return this._config.GetConfigurationValue<bool>("IsSaveOGRN"); }
            set { this._config.SetConfigurationValue<bool>("IsSaveOGRN", value); }

        }
    }
}
