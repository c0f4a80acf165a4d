using TaxonomyReader;
using System.Collections.Generic;
using XbrlConverter.Model;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис работы с предустановленными фильтрами
    /// </summary>
    public interface IFilterService
    {
        /// <summary>
        /// Keyed by filter group; used when no custom filter is set.
        /// </summary>
        SerializableDictionary<string, List<DomainInfo>> DefaultFilter { get; set; }

        SerializableDictionary<string, List<AxisFilter>> CustomFilter { get; set; }

        /// <summary>
        /// переименовать отображение на экране элемента типизированного измерения (поле по умолчанию)
        /// </summary>
        /// <param name="axisId">идентификатор измерения</param>
        /// <param name="memberValueOld">старое значение</param>
        /// <param name="memberValueNew">новое значение</param>
        void RenameOpenDimensionMember(string axisId, string memberValueOld, string memberValueNew);

        /// <summary>
        /// Removes a typed member from the filters.
        /// </summary>
        void DeleteOpenDimensionMember(string axisId, string memberValue);

        /// <summary>
        /// Сохраняет изменения в пользовательских фильтрах
        /// </summary>
        /// <param name="key">идентификатор группы фильтров</param>
        /// <param name="changes">изменения</param>
        public void ApplyCustomFilterChanges(string key, Dictionary<string,Dictionary<string,bool>> changes);

        /// <summary>
        /// Changes map axis to member to a visible flag.
        /// </summary>
        public void SetDefaultFilterChanges(Dictionary<string, Dictionary<string, bool>> changes);
    }
}
