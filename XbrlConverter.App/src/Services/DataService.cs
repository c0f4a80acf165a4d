using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.Messages;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2008_existence_assertion;
using XbrlTaxonomyNet.XML.xbrl_org_2008_value_assertion;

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

        private PackageModel package;
        private IXBRLConverterContext context;

        /// <summary>
        /// The views refresh on the package messages sent here.
        /// </summary>
        public PackageModel Package
        {
            get => package;
            set
            {
                package = value;
                if (value == null)
                    WeakReferenceMessenger.Default.Send(new PackageSetNullMessage());
                else
                    WeakReferenceMessenger.Default.Send(new PackageLoadedMessage());
            }
        }
        public Tree DefinitionTree { get; set; }
        public InformationProvider TaxonomyInfo { get; set; }
        public IEnumItemsFactory EnumFactory { get; set; }
        public ITableCellsFactory CellFactory { get; set; }
        public IXBRLConverterContext Context { get => context ??= new XBRLConverterSystemContext(); set => context = value; }
        public SModel StructuralTableModel { get; set; }
        public TableFilter Filter { get; set; }
        public TableLinkbase Table { get; set; }
        public TreeItemHypercube TreeHypercube { get; set; }
        public TableIndexer ValueToTableIndex { get; set; }
        /// <summary>
        /// Built on first use for the loaded taxonomy's tables; a new taxonomy drops it.
        /// </summary>
        public TableIndexerLight ConceptContextToTableIndex
        {
            get => conceptContextToTableIndex ??= new TableIndexerLight(this, Ioc.Default.GetService<ILogService>(), Ioc.Default.GetService<IDialogService>(), Ioc.Default.GetService<IDispatcherService>(),
                TaxonomyInfo.ListTables.Select(t => new TableModel(t.Item2, t.Item1)).ToList());
            set => conceptContextToTableIndex = value;
        }
        private TableIndexerLight conceptContextToTableIndex;
        public OpenModeEnum OpenMode { get; set; }
        /// <summary>
        /// Ids of the loaded entry point's existence and value assertions: the validation dialog lists
        /// them, and the ones ticked there choose the assertions run by their id.
        /// </summary>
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
            conceptContextToTableIndex = null;
            Assertions.Clear();
            Assertions.UnionWith(TaxonomyInfo.Taxonomy.FindElementsOfType<existenceAssertion>(TaxonomyInfo.Taxonomy.Links).Select(p => p.Item1.id)
                .Concat(TaxonomyInfo.Taxonomy.FindElementsOfType<valueAssertion>(TaxonomyInfo.Taxonomy.Links).Select(p => p.Item1.id)));
            EnumFactory = new EnumItemsFactoryTaxonomy(TaxonomyInfo.Taxonomy);
            CellFactory = new TableCellsFactory(Context, this, Ioc.Default.GetService<IDialogService>(), Ioc.Default.GetService<IDispatcherService>(), Ioc.Default.GetService<ICellSyncService>(), true);
            DefinitionTree = new Tree(new TreeInformationProvider(this, Ioc.Default.GetService<IDialogService>(), Ioc.Default.GetService<IDispatcherService>(), Ioc.Default.GetService<ICellSyncService>()));
            WeakReferenceMessenger.Default.Send(new TaxonomyInfoLoadedMessage());
        }

        public string GetFullNmspByPrefix(string pfx)
        {
            return TaxonomyInfo?.Taxonomy?.NamespaceManager.LookupNamespace(pfx);
        }
    }
}
