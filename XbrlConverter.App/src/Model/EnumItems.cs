using XbrlTaxonomyNet;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaxonomyReader;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Представляет доменные элементы заданного перечнюсимого элемента
    /// </summary>
    public interface IEnumItems
    {
        /// <summary>
        /// Тип элемента
        /// </summary>
        XsdType ElType { get; }

        /// <summary>
        /// Список доменов. Ключ - значение домена (имя элемента), значение - имя для отображения
        /// </summary>
        Dictionary<string, string> EnumItems { get; }

        /// <summary>
        /// Полное имя роли определения
        /// </summary>
        string EnumRole { get; }

        /// <summary>
        /// Список элементов с именем для отображения, идентификатором роли и порядком
        /// </summary>
        ObservableCollection<DomainElement> DomainElements { get; }
    }

    /// <summary>
    /// Фабрика доменных элементов
    /// </summary>
    public interface IEnumItemsFactory
    {
        /// <summary>
        /// Коллекция доменов пуста
        /// </summary>
        ObservableCollection<DomainElement> EmptyItemsCollection { get; }

        /// <summary>
        /// Получить элементы перечислимого типа
        /// </summary>
        IEnumItems GetEnumItems(IConcept concept);

        /// <summary>
        /// Очистить кэш
        /// </summary>
        void Clear();
    }
}
