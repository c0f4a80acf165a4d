using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Правило проверки контекста
    /// </summary>
    public interface ICheckContext
    {
        /// <summary>
        /// Проверить контекст
        /// </summary>
        /// <param name="context">Контекст экземпляра Xbrl</param>
        /// <param name="fileRelation">Относительный путь в пакетном файле</param>
        /// <param name="informationProvider">Поставщик информации для загрузки</param>
        /// <returns>true, если прошел проверку в противном случае - false</returns>
        bool Check(Context context, IXbrlDataLoaderSourceFileRelation fileRelation, IXbrlDataLoaderInformationProvider informationProvider);
    }
}
