/*
 * Builds the same kind of reverse index as TableIndexer, but against a newly constructed instance
 * owned by this indexer. Its keys are cell positions, made of concept plus dimension members,
 * rather than filled values. The constructor sets up the context once. IndexTables then walks
 * every role, GetZHeaders builds each table and caches its z-axis combinations in the context, and
 * IndexTable fills the table per combination and records each value cell that has a concept.
 * Typed-member values are replaced by one fixed name, so keys identify a cell by concept and
 * dimensions only.
 */
using Avalonia.Controls.Shapes;
using XbrlConverter.Instance;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Unlike TableIndexer, no parameters are copied and the context is not refreshed between
    /// tables; all context values are set once in the constructor.
    /// </summary>
    public class TableIndexerLight
    {
        #region properties
        private System.Collections.Generic.IList<TableModel> tableRoles;
        private Services.IDataService _data;
        private Services.IDialogService _dialog;
        private Services.IDispatcherService _dispatcher;
        private Services.ICellSyncService _cellSync;
        /// <summary>
        /// The tuple creator and the context both point at this instance rather than at the data
        /// service's instance.
        /// </summary>
        private Instance.Instance instance;
        private Services.ILogService _log;
        #endregion
        #region constructors
        public TableIndexerLight(Services.IDataService data, Services.ILogService log,
            Services.IDialogService dialog, Services.IDispatcherService dispatcher,
            System.Collections.Generic.IList<TableModel> tableRoles)
        {
            this.tableRoles = tableRoles;

            this._data = data;
            this._log = log;
            this._dialog = dialog;
            this._cellSync = new Services.DummyCellSyncService();
            this._dispatcher = dispatcher;
            this.instance = new Instance.Instance();

            this.sourceContext = new XBRLConverterContext();
            this.sourceContext.TupleInstanceCreator = new AspectTupleInstanceCreator(this._data.TaxonomyInfo.Taxonomy, instance);
            this.sourceContext.ClosedDimMembersManager = this._data.Context.ClosedDimMembersManager;
            this.sourceContext.XBRLInstance = this.instance;
            // The entity and periods are copied from the data service only here, so later changes
            // there do not reach this indexer.
            this.sourceContext.DefEntity = this._data.Context.DefEntity;
            this.sourceContext.DefInstantPeriod = this._data.Context.DefInstantPeriod;
            this.sourceContext.DefDurationPeriod = this._data.Context.DefDurationPeriod;
        }
        #endregion
        #region source
        private XbrlTaxonomyNet.InformationProvider sourceInformationProvider;
        public XbrlTaxonomyNet.InformationProvider SourceInformationProvider
        {
            // Created lazily on first read from the taxonomy, this context and the taxonomy's
            // expression and expression-context factories. Assigning null makes the next read
            // build a new one.
            get => this.sourceInformationProvider ??= new XBRLConvetrerInformationProviderXlsx(this._data.TaxonomyInfo.Taxonomy, this.SourceContext, this._data.TaxonomyInfo.ExpressionFactory, this._data.TaxonomyInfo.ExpressionContextFactory, true);
            set => this.sourceInformationProvider = value;
        }
        public IXBRLConverterContext sourceContext;
        public IXBRLConverterContext SourceContext { get => this.sourceContext; }
        #endregion
        #region index
        public System.Collections.Generic.Dictionary<TableIndexerXbrlCell, System.Collections.Generic.HashSet<TableIndexerTable>> index;
        /// <summary>
        /// Becomes true only after a full IndexTables run and is never reset. A later run that
        /// throws leaves the value from the earlier success.
        /// </summary>
        public bool TablesIndexed { get; private set; }
        public void IndexTables()
        {
            // Clears in place, so references obtained earlier from Index see the rebuilt contents.
            this.Index.Clear();
            foreach (var tableRole in this.tableRoles)
                this.IndexTable(tableRole);
            this.TablesIndexed = true;
        }
        public System.Collections.Generic.Dictionary<TableIndexerXbrlCell, System.Collections.Generic.HashSet<TableIndexerTable>> Index
        {
            get
            {
                if (this.index is null)
                    this.index = new System.Collections.Generic.Dictionary<TableIndexerXbrlCell, System.Collections.Generic.HashSet<TableIndexerTable>>();
                return this.index;
            }
        }
        private void CreateOrRefreshIndex()
        {
            // Replaces the dictionary rather than clearing it, so a caller holding the old one
            // keeps the previous results.
            this.index = new System.Collections.Generic.Dictionary<TableIndexerXbrlCell, System.Collections.Generic.HashSet<TableIndexerTable>>();
            this.IndexTables();
        }
        #endregion
        #region filled table
        /// <summary>
        /// Builds the table model, fills it with values and returns the result <see cref="TableLinkbase"/>
        /// </summary>
        /// <param name="ip">The source InformationProvider</param>
        /// <param name="ctx">The source converter context</param>
        /// <param name="tableModel">The table to fill</param>
        /// <param name="zHeader">A column (z-Achse) that represents a dimensional table</param>
        /// <returns></returns>
        public TableLinkbase GetFilledTable(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
        {
            return this.FillTable(ip, ctx, tableModel, zHeader);
        }
        public System.Collections.Generic.IList<AxisZHeaderCombination> GetZHeaders(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel)
        {
            // IndexTable never clears this cache here. The cached list is returned only when the
            // same role is indexed again; moving to a different role always triggers a rebuild.
            if (ctx.AllZHeaderCombinatons is not null && ctx.SelectedTableRole == tableModel.Role)
                return ctx.AllZHeaderCombinatons;

            // Building with no z-header nulls SelectedZHeaders, so after a rebuild the first
            // combination becomes the default selection.
            var az = this.BuildTableInt(ip, ctx, tableModel).GetZHeaders();
            ctx.ZHeadersCount = az.ZHeaders.Count;
            var hc = az.GetAllHeaderCombinatons();
            if (ctx.SelectedZHeaders is null)
                ctx.SelectedZHeaders = hc is not null ? hc.FirstOrDefault() : null;
            ctx.AllZHeaderCombinatons = hc;
            return hc;
        }
        private TableLinkbase BuildTableInt(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader = null)
        {
            // Each build overwrites the role, z-header, structural model and table models in the
            // context.
            ctx.SelectedTableRole = tableModel?.Role;
            ctx.SelectedZHeaders = zHeader;
            var strTableModel = new XbrlTaxonomyNet.Table.SModel(ip, tableModel.Role);
            ctx.StructuralTableModel = strTableModel;
            ctx.TableModel = strTableModel.GetTM();

            var cellFactory = new TableCellsFactory(ctx, this._data, this._dialog, this._dispatcher, this._cellSync, false);
            ctx.TableLinkbaseModel = new TableLinkbase(ctx.TableModel, cellFactory);
            return ctx.TableLinkbaseModel;
        }
        private TableLinkbase FillTable(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
        {
            this.BuildTableInt(ip, ctx, tableModel, zHeader);
            // FillTable uses the z-header that BuildTableInt just stored in the context; a null
            // zHeader fills without a z selection.
            ctx.TableLinkbaseModel.FillTable(ctx.SelectedZHeaders);
            return ctx.TableLinkbaseModel;
        }
        #endregion
        #region indexing
        public void IndexTable(TableModel tableModel)
        {
            if (tableModel is { })
            {
                var zHeaders = this.GetZHeaders(this.SourceInformationProvider, this.SourceContext, tableModel);
                // ZHeadersCount is only updated on a rebuild, so on a cache hit it still holds the
                // count from the earlier build of the same role.
                if (this.SourceContext.ZHeadersCount > 0)
                {
                    foreach (var zHeader in zHeaders)
                        this.IndexTable(tableModel, zHeader);
                }
                else
                {
                    this.IndexTable(tableModel, null);
                }
            }
        }

        private void IndexTable(TableModel tableModel, AxisZHeaderCombination zHeader)
        {
            var tab = this.GetFilledTable(SourceInformationProvider, this.SourceContext, tableModel, zHeader);
            // Starting at the header depths skips header rows and columns.
            for (int x = tab.HeaderYDepth; x < tab.TableLengthX; x++)
            {
                for (int y = tab.HeaderXDepth; y < tab.TableLengthY; y++)
                {
                    var cell = tab.Tab[x, y];
                    // No displayed-value check is made here, so every value cell with a concept is
                    // indexed whether or not it shows a value.
                    if (cell is ITableCellValue tcv && tcv.ConceptRef is { })
                    {
                        // Find cell
                        var members = Utility.GetMembersFromContext(tcv.ContextRef);
                        var contextBuilder = TableIndexerXbrlContext.Builder.Create();
                        foreach (var member in members)
                        {
                            if (member is DimensionTypedMember dtm)
                                contextBuilder.AddDimensionMember(new DimensionTypedMember(dtm.DimensionQname, "test"));
                            else
                                contextBuilder.AddDimensionMember(member);
                        }
                        // Both dates are passed as null and become DateTime.MinValue, so keys
                        // differ only by concept and dimension members.
                        var key = new TableIndexerXbrlCell(tcv.ConceptRef.Qname, 
                            contextBuilder.Build(), 
                            null, null);
                        // Reading through Index creates the field if needed, which the direct Add
                        // below relies on.
                        if (!this.Index.TryGetValue(key, out var tables))
                        {
                            
                            tables = new global::System.Collections.Generic.HashSet<TableIndexerTable>();
                            this.index.Add(key, tables);
                        }

                        // Role, label and z-header labels in axis order. Equality ignores the
                        // label, so a repeat of the same role and z-headers adds nothing.
                        var builder = TableIndexerTable.Builder.Create(tableModel.Role, tableModel.Label);
                        if (zHeader is not null)
                        {
                            foreach(var z in zHeader.AxisZHeaders)
                            {
                                builder.AddZHeader(z.Label);
                            }
                        }
                        var table = builder.Build();

                        if (!tables.Contains(table))
                            tables.Add(table);
                    }
                }
            }
        }
        #endregion
    }
}
