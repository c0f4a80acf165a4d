using CommunityToolkit.Mvvm.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Model.Table;
using XbrlConverter.Model.Tree;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис для доступа к значениям главных компонентов: the open package, its taxonomy and the
    /// table or tree being edited. The busy state is the main view model's.
    /// </summary>
    public class DataService : IDataService
    {
        private TableStaticModels staticModels;

        private MainViewModel Main => Ioc.Default.GetService<MainViewModel>();

        public bool IsBusy { get => Main.IsBusy; set => Main.IsBusy = value; }
        public string BusyContent { get => Main.BusyContent; set => Main.BusyContent = value; }
        public CancellationTokenSource AsyncOperationCancellationTokenSource { get => Main.CurentAsyncOperationCancellationTokenSource; set => throw new NotSupportedException(); }

        public PackageModel Package { get; set; }
        public Tree DefinitionTree { get; set; }
        public InformationProvider TaxonomyInfo { get; set; }
        public IEnumItemsFactory EnumFactory { get; set; }
        public ITableCellsFactory CellFactory { get; set; }
        public IXBRLConverterContext Context { get; set; }
        public SModel StructuralTableModel { get; set; }
        public TableFilter Filter { get; set; }
        public TableLinkbase Table { get; set; }
        public TreeItemHypercube TreeHypercube { get; set; }
        public TableIndexer ValueToTableIndex { get; set; }
        public TableIndexerLight ConceptContextToTableIndex { get; set; }
        public OpenModeEnum OpenMode { get; set; }
        public HashSet<string> Assertions { get; } = new HashSet<string>();
        public ClosedDimMembersManager ClosedDimMembersManager { get; } = new ClosedDimMembersManager();

        public TableStaticModels StaticModels => staticModels ??= new TableStaticModels(this, Ioc.Default.GetService<IDialogService>(), Ioc.Default.GetService<IDispatcherService>());

        public async Task LoadTaxonomyInformationProvider(string taxonomyPath, string ep)
        {
            TaxonomyInfo = await Task.Run(() =>
            {
                var taxonomy = new TaxonomyXBRL();
                taxonomy.LoadEP(taxonomyPath, ep);
                return new XBRLConvetrerInformationProvider { Taxonomy = taxonomy };
            });
            ClosedDimMembersManager.Clear();
            staticModels = null;
        }

        public string GetFullNmspByPrefix(string pfx)
        {
            return TaxonomyInfo?.Taxonomy?.NamespaceManager.LookupNamespace(pfx);
        }
    }
}
