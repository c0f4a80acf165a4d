using System.Threading;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using System.Collections.Generic;
using System.Threading.Tasks;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис для доступа к значениям главных компонентов
    /// </summary>
    public interface IDataService : IGetFullNmspByPrefix
    {
        /// <summary>
        /// IsBusy, BusyContent and the token source form one busy state; set them together so the
        /// busy indicator and cancellation stay in step.
        /// </summary>
        bool IsBusy { get; set; }
        string BusyContent { get; set; }
        /// <summary>
        /// Settable, so a new long operation can replace the source; cancel through the current
        /// instance, not a cached one.
        /// </summary>
        CancellationTokenSource AsyncOperationCancellationTokenSource { get; set; }




        PackageModel Package { get; set; }
        Tree DefinitionTree { get; set; }


        InformationProvider TaxonomyInfo { get; set; }

        IEnumItemsFactory EnumFactory { get; set; }
        ITableCellsFactory CellFactory { get; set; }
        IXBRLConverterContext Context { get; set; }

        SModel StructuralTableModel { get; set; }

        /// <summary>
        /// Table, Filter and StructuralTableModel describe the table opened for editing.
        /// </summary>
        TableFilter Filter { get; set; }

        TableLinkbase Table { get; set; }

        /// <summary>
        /// Hypercube selected in the tree view; the table members above belong to the table view.
        /// </summary>
        TreeItemHypercube TreeHypercube { get; set; }

        /// <summary>
        /// Индексы значений по идентификатору записи панели
        /// </summary>
        TableIndexer ValueToTableIndex { get; set; }

        /// <summary>
        /// Облегченный индекс TableIndexerLight (ConceptContextToTableIndexer) с ключом Концепт+Контекст, на случай установки значения
        /// </summary>
        TableIndexerLight ConceptContextToTableIndex { get; set; }

        /// <summary>
        /// Loads the taxonomy of the open package (folder or zip, and its entry point) into TaxonomyInfo.
        /// </summary>
        Task LoadTaxonomyInformationProvider(string taxonomyPath, string ep);

        OpenModeEnum OpenMode { get; set; }
        HashSet<string> Assertions { get; }
        TableStaticModels StaticModels { get; }
        ClosedDimMembersManager ClosedDimMembersManager { get; }
    }

}
