using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Правило проверки факта
    /// </summary>
    public interface ICheckFact
    {
        /// <summary>
        /// Проверить контекст
        /// </summary>
        /// <param name="fact">Факт экземпляра Xbrl</param>
        /// <param name="fileRelation">Относительный путь в пакетном файле</param>
        /// <param name="informationProvider">Поставщик информации для загрузки</param>
        /// <returns>true, если прошел проверку в противном случае - false</returns>
        bool Check(Fact fact, XbrlConverter.Instance.Context context, XbrlConverter.Instance.Unit unit, IXbrlDataLoaderSourceFileRelation fileRelation, IXbrlDataLoaderInformationProvider informationProvider);
    }
}
