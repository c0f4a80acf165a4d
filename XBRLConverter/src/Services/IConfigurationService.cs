namespace XBRLConverter.Services
{
    /// <summary>
    /// Сервис для чтения и записи параметров конфигурации
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// T is chosen by the caller, so reading a name back with a different T than it was written
        /// with depends on the implementation's conversion.
        /// </summary>
        T GetConfigurationValue<T>(string name);

        void SetConfigurationValue<T>(string name, T value);
    }
}
