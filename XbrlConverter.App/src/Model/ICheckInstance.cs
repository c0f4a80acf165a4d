using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Правило проверки экземпляра Xbrl
    /// </summary>
    public interface ICheckInstance
    {
        /// <summary>
        /// Проверить контекст
        /// </summary>
        /// <param name="instance">Экземпляр Xbrl</param>
        /// <param name="source">Источник загрузки данных Xbrl</param>
        /// <param name="informationProvider">Поставщик информации для загрузки</param>
        /// <returns>true, если прошел проверку в противном случае - false</returns>
        bool Check(XbrlInstance instance, IXbrlDataLoaderSource source, IXbrlDataLoaderInformationProvider informationProvider);
    }
}
