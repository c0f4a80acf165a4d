/*
 * Acts as a reduced data service for Excel export by wrapping another IDataService. Package,
 * taxonomy info, enum factory, namespace lookup and the closed-dimension manager come from the
 * wrapped service. The definition tree, hypercube, context, open mode and assertion set are held
 * locally, so the export can change them without touching the wrapped service. All remaining
 * members throw NotSupportedException on get and set, and reading any of them fails at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Export
{
    /// <summary>
    /// облегчённая реализация сервис данных для отчетов
    /// </summary>
    public class TreeExcelDataService : IDataService, IGetFullNmspByPrefix
    {
        /// <summary>
        /// The wrapped service; forwarding getters read it on each call, so they show its current
        /// state.
        /// </summary>
        private IDataService data;
        private IXBRLConverterContext context;
        /// <summary>
        /// Per-export state set by the caller; assigning it here leaves the wrapped service's own
        /// tree and hypercube unchanged.
        /// </summary>
        private Tree definitionTree;
        private TreeItemHypercube treeHypercube;
        private OpenModeEnum openMode;
        /// <summary>
        /// Starts empty and belongs to this instance only; Assertions returns this same set, so
        /// callers add to it directly.
        /// </summary>
        private HashSet<string> assertions = new HashSet<string>();

        public TreeExcelDataService(IDataService data, IXBRLConverterContext context)
        {
            this.data = data;
            this.context = context;
        }

        public bool IsBusy { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public string BusyContent { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public CancellationTokenSource AsyncOperationCancellationTokenSource { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        /// <summary>
        /// The getter forwards but the setter throws, so the package cannot be swapped through this
        /// wrapper.
        /// </summary>
        public Model.PackageModel Package { get => data.Package; set => throw new System.NotSupportedException(); }
        public Tree DefinitionTree { get => definitionTree; set => definitionTree = value; }
        public InformationProvider TaxonomyInfo { get => data.TaxonomyInfo; set => throw new System.NotSupportedException(); }
        public IEnumItemsFactory EnumFactory { get => data.EnumFactory; set => throw new System.NotSupportedException(); }
        public ITableCellsFactory CellFactory { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        /// <summary>
        /// The context passed to the constructor can be replaced later; no other member of this
        /// class reads it.
        /// </summary>
        public IXBRLConverterContext Context { get => context; set => context = value; }
        public SModel StructuralTableModel { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public TableFilter Filter { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public TableLinkbase Table { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public TreeItemHypercube TreeHypercube { get => treeHypercube; set => treeHypercube = value; }
        public TableIndexer ValueToTableIndex { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public TableIndexerLight ConceptContextToTableIndex { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }

        /// <summary>
        /// Loads nothing and returns null instead of a Task.
        /// </summary>
        public Task LoadTaxonomyInformationProvider(string taxonomyPath, string ep)
        {
            return null!;
        }

        public string GetFullNmspByPrefix(string pfx)
        {
            return data.GetFullNmspByPrefix(pfx);
        }

        public OpenModeEnum OpenMode { get => openMode; set => openMode = value; }
        public HashSet<string> Assertions => assertions;
        /// <summary>
        /// Throws on read, like the other members the export path does not support.
        /// </summary>
        public TableStaticModels StaticModels => throw new System.NotSupportedException();

        public ClosedDimMembersManager ClosedDimMembersManager => data.ClosedDimMembersManager;
    }
}
