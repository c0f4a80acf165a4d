using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Правило проверки элемента единицы измерения
    /// </summary>
    public interface ICheckUnit
    {
        /// <summary>
        /// Проверка определения единицы измерения
        /// </summary>
        /// <param name="unit">Элемент с определением единицы измерения</param>
        /// <param name="fileRelation">Путь к source-файлу и описание</param>
        /// <param name="informationProvider">Поставщик информации для загрузки</param>
        /// <returns>true, если прошел проверку в противном случае - false</returns>
        bool Check(Unit unit, IXbrlDataLoaderSourceFileRelation fileRelation, IXbrlDataLoaderInformationProvider informationProvider);
    }
}
