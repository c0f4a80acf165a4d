using TaxonomyReader;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using Telerik.Windows.Controls;
using XBRLConverter.Instance;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.XML.xbrl_org_2014_table_model;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Типы ячеек в таблице
    /// </summary>
    public enum TableCellItemTypeEnum
    {
        /// <summary>
        /// Список выбора
        /// </summary>
        ComboBox = 1,

        /// <summary>
        /// Список выбора с наличием опции мультивыбора
        /// </summary>
        ComboBoxMultySelect = 11,

        /// <summary>
        /// Выбор даты с выбором времени
        /// </summary>
        DataTimePicker = 2,

        /// <summary>
        /// Выбор даты
        /// </summary>
        DataPicker = 21,

        /// <summary>
        /// Текстовое поле для данных
        /// </summary>
        TextBox = 3,

        /// <summary>
        /// Текстовое поле для данных с десятичными значениями
        /// </summary>
        TextBoxNumericDecimal = 4,

        /// <summary>
        /// Текстовое поле для целых данных
        /// </summary>
        TextBoxNumeric = 5,

        /// <summary>
        /// All values are explicit and do not follow declaration order: the variants take 11 and 21
        /// next to 1 and 2, and header kinds take 100–105. No member is 0, so
        /// default(TableCellItemTypeEnum) matches no name. A new member must take an unused number.
        /// DateTimeItemType (6) is a separate value from DataTimePicker (2).
        /// </summary>
        DateTimeItemType = 6,

        /// <summary>
        /// Левый верхний угол
        /// </summary>
        HeaderLeftCorner = 100,

        /// <summary>
        /// Заголовок оси X
        /// </summary>
        HeaderX = 101,

        /// <summary>
        /// Заголовок оси Y
        /// </summary>
        HeaderY = 102,

        /// <summary>
        /// Заголовок оси Z
        /// </summary>
        HeaderZ = 103,

        /// <summary>
        /// Заголовок оси X с отображением идентификатора роли нумерации строк
        /// </summary>
        HeaderRcCodeX = 104,

        /// <summary>
        /// Заголовок оси Y с отображением идентификатора роли нумерации строк
        /// </summary>
        HeaderRcCodeY = 105
    }

    /// <summary>
    /// Представляение заголовка оси
    /// </summary>
    public interface ITableCellHeader : ITableCell
    {
        /// <summary>
        /// Команда добавления выбранных осей в таблицу
        /// </summary>
        RelayCommand<Axis> AddAspectValueCommand { get; }

        /// <summary>
        /// Border thickness is settable on each header.
        /// </summary>
        Thickness BorderThickness { get; set; }

        /// <summary>
        /// Имя аспекта дочернего заголовка по оси X
        /// </summary>
        string ChildNodeOpenAspectNameX { get; set; }

        /// <summary>
        /// Имя аспекта дочернего заголовка по оси Y
        /// </summary>
        string ChildNodeOpenAspectNameY { get; set; }

        /// <summary>
        /// These are Telerik GridView column objects. They are get-only, so callers cannot replace
        /// them through this interface.
        /// </summary>
        GridViewDataColumn Column { get; }

        /// <summary>
        /// ColumnGroup goes with Column and is also get-only.
        /// </summary>
        GridViewColumnGroup ColumnGroup { get; }

        /// <summary>
        /// Команда удаления аспекта из оси
        /// </summary>
        RelayCommand<Axis> DelAspectValueCommand { get; }

        XsdType ElType { get; }

        bool EmptyNode { get; set; }

        /// <summary>
        /// Дочерние заголовки для ввода данных
        /// </summary>
        bool ForDataEntry { get; set; }

        /// <summary>
        /// This flag is get-only, while ChildNodeOpenAspectName, ChildNodeOpenAspectNameX and
        /// ChildNodeOpenAspectNameY all have setters.
        /// </summary>
        bool HasChildNodeOpenAspectName { get; }

        /// <summary>
        /// HasRollup and Rollup are two separate settable flags.
        /// </summary>
        bool HasRollup { get; set; }

        /// <summary>
        /// Идентификатор аспекта для открытого измерения
        /// </summary>
        string IdOpenAspectNode { get; set; }

        bool IsLeaf { get; set; }

        /// <summary>
        /// IsOpenAspectNode is get-only, while IdOpenAspectNode and NodeOpenAspectName have
        /// setters.
        /// </summary>
        bool IsOpenAspectNode { get; }

        /// <summary>
        /// Имя аспекта
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Имя аспекта открытого измерения
        /// </summary>
        string NodeOpenAspectName { get; set; }

        /// <summary>
        /// Параметры для правил для определенного открытого измерения
        /// </summary>
        List<constrainttype> OpenNodeConstraints { get; set; }

        /// <summary>
        /// Parent is typed as ITableCellHeader, so headers chain upward into a hierarchy through
        /// this property. It is settable, so a header can be moved under another parent.
        /// </summary>
        ITableCellHeader Parent { get; set; }

        /// <summary>
        /// Роль нумерации строк, если это свойство
        /// </summary>
        string RcCode { get; set; }

        /// <summary>
        /// Определяет, является ли элемент агрегированным
        /// </summary>
        /// <remarks>
        /// Пересчитывается при изменении выбранного анаспекта
        /// </remarks>
        bool Rollup { get; set; }

        /// <summary>
        /// Текущий идентификатор аспекта (QName), если это свойство
        /// </summary>
        string TagSelector { get; set; }

        /// <summary>
        /// Идентификаторы аспектов, выбранные в настоящий момент (используется для checkbox-коллекции)
        /// </summary>
        List<string> TagSelectors { get; set; }

        Thickness YHeaderMargin { get; }

        /// <summary>
        /// Уровень элементов по оси Y
        /// </summary>
        int YLevel { get; set; }

        /// <summary>
        /// Удалить аспект из определенной оси таблицы
        /// </summary>
        void DelAspectValue(Axis axis, bool delTableData = false, TableLinkbase table = null, bool setParentTupleForDE = false);
    }

    /// <summary>
    /// Типы поиска селекции в ячейках
    /// </summary>
    public enum SelectionSearchModeEnum
    {
        /// <summary>
        /// Вхождение последовательности курсора в найденных ячейках,
        /// когда значение последовательности нескольких символов 
        /// является подстрокой текста ячейки.
        /// Например: "Ba" содержится в строке "Bar".
        /// </summary>
        Entrance,

        /// <summary>
        /// Точное совпадение курсора с текстом ячейки
        /// </summary>
        Exact
    }

    /// <summary>
    /// Представляет значение ячейки таблицы
    /// </summary>
    public interface ITableCellValue : ITableCell
    {
        /// <summary>
        /// CanChangeDecimals and CellValueEditable are get-only, while Editable from ITableCell has
        /// a setter.
        /// </summary>
        bool CanChangeDecimals { get; }
        bool CellValueEditable { get; }
        string CommentText { get; }

        /// <summary>
        /// Параметры для определения правил для оси X здесь
        /// </summary>
        List<constrainttype> ConstraintsX { get; set; }

        /// <summary>
        /// Параметры для определения правил для оси Y здесь
        /// </summary>
        List<constrainttype> ConstraintsY { get; set; }

        /// <summary>
        /// Параметры для определения правил для оси Z здесь
        /// </summary>
        List<constrainttype> ConstraintsZ { get; set; }

        /// <summary>
        /// ConceptRef is get-only, but ContextRef can be reassigned.
        /// </summary>
        IConcept ConceptRef { get; }
        Context ContextRef { get; set; }

        /// <summary>
        /// SelectedEnumItems has no setter, so this method is the member that takes a whole
        /// selection list.
        /// </summary>
        void SetSelectedEnumItems(IList<DomainElement> enumItems);

        /// <summary>
        /// FormatType uses FormatTypeEnum, whose only named value is Decimals = 1. FormatValue is a
        /// plain int with no range given here.
        /// </summary>
        FormatTypeEnum FormatType { get; set; }
        int FormatValue { get; set; }
        /// <summary>
        /// These have the same names as members of ITableCellHeader. The two interfaces share only
        /// ITableCell, so a class that implements both meets each pair with a single member of
        /// matching signature.
        /// </summary>
        bool HasChildNodeOpenAspectName { get; }

        bool IsOpenAspectNode { get; }

        Period PeriodRef { get; }

        /// <summary>
        /// Правила ячейки
        /// </summary>
        string RestrictionsInfo { get; }

        /// <summary>
        /// Идентификаторы аспектов, выбранные в настоящий момент (используется для checkbox-коллекции)
        /// </summary>
        List<string> TagSelectors { get; set; }

        /// <summary>
        /// UnitConstraint and UnitRef are two separate Unit members, and both are settable.
        /// </summary>
        Unit UnitConstraint { get; set; }
        Unit UnitRef { get; set; }

        /// <summary>
        /// Тип элемента таксономии
        /// </summary>
        XsdType ElType { get; }
    }

    /// <summary>
    /// Фабрика ячеек таблицы
    /// </summary>
    public interface ITableCellsFactory
    {
        /// <summary>
        /// GetTableCellHeader takes the item type to build, while GetTableCellValue takes no
        /// argument.
        /// </summary>
        ITableCellValue GetTableCellValue();
        ITableCellHeader GetTableCellHeader(TableCellItemTypeEnum tableCellItemType);
        AxisZHeaders GetAxisZHeaders();
        AxisZHeader GetAxisZHeader();
    }
}
