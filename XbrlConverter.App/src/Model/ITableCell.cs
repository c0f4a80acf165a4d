using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia.Media;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Представляет ячейку таблицы
    /// </summary>
    public interface ITableCell
    {
        /// <summary>
        /// Значение ячейки
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// Значение ячейки для пользователя
        /// </summary>
        string UiValue { get; set; }

        /// <summary>
        /// Тип ячейки
        /// </summary>
        TableCellItemTypeEnum ItemType { get; }

        /// <summary>
        /// Editable has a setter while ItemType does not, so editability can change without
        /// changing the cell type.
        /// </summary>
        bool Editable { get; set; }

        /// <summary>
        /// Элементы-домены для списка выбора
        /// </summary>
        ObservableCollection<DomainElement> EnumItems { get; }

        /// <summary>
        /// Выбранный элемент-домен
        /// </summary>
        DomainElement EnumItem { get; set; }

        /// <summary>
        /// Выбранные элементы-домены при мультивыборе
        /// </summary>
        ObservableCollection<DomainElement> SelectedEnumItems { get; }

        bool HasComments { get; set; }

        /// <summary>
        /// This is the Avalonia TextAlignment and it is get-only, so callers cannot set it through this
        /// interface.
        /// </summary>
        TextAlignment TextAlignment { get; }

        /// <summary>
        /// The constraint type comes from the 2014 table model namespace, and the setter can
        /// replace the whole list.
        /// </summary>
        List<constrainttype> Constraints { get; set; }

        /// <summary>
        /// Имя аспекта дочернего заголовка
        /// </summary>
        string ChildNodeOpenAspectName { get; set; }

        /// <summary>
        /// Идентификатор найденной ячейки
        /// </summary>
        string FoundCellId { get; set; }

        bool HasFoundCellId { get; }

        bool IsSelectedFoundCell { get; set; }

        bool IsInViewMode { get; }

        bool ShowToolTip { get; }

        int RowIndex { get; set; }

        int ColumnIndex { get; set; }
    }
}
