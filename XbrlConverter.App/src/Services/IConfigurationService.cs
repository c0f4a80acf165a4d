/*
 * Named, typed configuration values: read with or without a default, write them, and Save.
 */
namespace XbrlConverter.Services
{
    public interface IConfigurationService
    {
        void Save();
        T GetConfigurationValue<T>(string name);
        T GetConfigurationValue<T>(string name, T defaultValue);
        void SetConfigurationValue<T>(string name, T value);
    }
}
