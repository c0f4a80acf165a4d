using XbrlConverter.Instance;
using XbrlTaxonomyNet;
using System.Collections.Generic;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Интерфейс контекста работы с пользовательскими настройками и заполненными данными для текущей таблицы
    /// </summary>
    public interface IXBRLConverterContext
    {
        /// <summary>
        /// Every member of this context has a setter. AllZHeaderCombinatons and ZHeadersCount are
        /// separate members, and nothing in this interface ties the count to the list's Count.
        /// DefInstantPeriod and DefDurationPeriod are likewise independent of each other.
        /// </summary>
        AspectTupleInstanceCreator TupleInstanceCreator { get; set; }

        /// <summary>
        /// Дефолтная единица измерени
        /// </summary>
        Unit DefaultUnit { get; set; }

        /// <summary>
        /// Определенная сущность
        /// </summary>
        /// <remarks>
        /// Используется для Z оси и для месячной отчетности банков
        /// </remarks>
        Entity DefEntity { get; set; }

        /// <summary>
        /// Выбранный пользователем период
        /// </summary>
        Period DefInstantPeriod { get; set; }

        /// <summary>
        /// Выбранный пользователем период
        /// </summary>
        Period DefDurationPeriod { get; set; }

        /// <summary>
        /// Структурная модель таблицы
        /// </summary>
        XbrlTaxonomyNet.Table.SModel StructuralTableModel { get; set; }

        /// <summary>
        /// RCA
        /// </summary>
        XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.tableModel TableModel { get; set; }

        /// <summary>
        /// Фильтр аспектов загруженных хыбранному LineItem
        /// </summary>
        TableFilter Filter { get; set; }

        /// <summary>
        /// Определение, file
        /// </summary>
        string SchemaReferenceHref { get; set; }

        /// <summary>
        /// Имеет экземпляр
        /// </summary>
        Instance.Instance XBRLInstance { get; set; }

        /// <summary>
        /// Гиперкуб дерева
        /// </summary>
        Tree.TreeItemHypercube TreeHypercube { get; set; }

        /// <summary>
        /// Кэш комбинаций z-осей
        /// </summary>
        IList<AxisZHeaderCombination> AllZHeaderCombinatons { get; set; }

        /// <summary>
        /// Выбранные заголовки
        /// </summary>
        AxisZHeaderCombination SelectedZHeaders { get; set; }

        /// <summary>
        /// Линкбейс таблицы (Structural model)
        /// </summary>
        TableLinkbase TableLinkbaseModel { get; set; }

        /// <summary>
        /// Кэш для количества комбинаций z-осей
        /// </summary>
        /// <remarks>
        /// Используется на лету, без рассчета всех комбинаций Z и вывод их в коллекции
        /// </remarks>
        int ZHeadersCount { get; set; }

        string SelectedTableRole { get; set; }

        IDictionary<string, List<TableTuples>> TableTuples { get; }

        IDictionary<RoleHeadersCombination, bool> SliceEliminationCompleted { get; }

        List<TableTuples> GetTuplesForTable(string key);

        ClosedDimMembersManager ClosedDimMembersManager { get; set; }
    }
}
