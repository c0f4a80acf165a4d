using System.Collections.Generic;
using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Правило проверки экземпляра Xbrl
    /// </summary>
    public interface ICheckFootnotes
    {
        /// <summary>
        /// Проверить контекст
        /// </summary>
        /// <param name="footnoteLink">Сноска в экземпляре Xbrl</param>
        /// <param name="source">Источник загрузки данных Xbrl</param>
        /// <param name="informationProvider">Поставщик информации для загрузки</param>
        /// <returns>true, если прошел проверку в противном случае - false</returns>
        bool Check(IList<FootnoteLinkType> footnoteLink, IXbrlDataLoaderSource source, IXbrlDataLoaderInformationProvider informationProvider);
    }
}
