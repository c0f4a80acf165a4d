/*
 * Builds a reverse index from the filled XBRL values of the live instance to the report tables
 * that show them. IndexTables walks the table roles in list order. For each role it copies
 * parameters and instance defaults from the data service into its own converter context and asks
 * GetZHeaders for the z-axis combinations. It then fills the table once per combination through
 * BuildTableInt and FillTable and records each non-empty value cell. The shared context carries
 * the selected role, z-header, structural model and filled TableLinkbase between these calls, so
 * their order matters.
 */
namespace XbrlConverter.Model
{
    /// <summary>
    /// Keys are TableIndexerXbrlValue objects built from concept QName, context id and unit id.
    /// Values are the distinct table and z-header entries in which that fact appears.
    /// </summary>
    public class TableIndexer
    {
        #region properties
        /// <summary>
        /// The list is held by reference, not copied, so changes the caller makes to it affect the
        /// next IndexTables run.
        /// </summary>
        private System.Collections.Generic.IList<TableModel> tableRoles;
        private Services.IDataService _data;
        private Services.ILogService _log;
        private Services.IDialogService _dialog;
        private Services.IDispatcherService _dispatcher;
        private Services.ICellSyncService _cellSync;
        #endregion
        #region constructors
        public TableIndexer(Services.IDataService data, Services.ILogService log, 
            Services.IDialogService dialog, Services.IDispatcherService dispatcher, 
            System.Collections.Generic.IList<TableModel> tableRoles)
        {
            this.tableRoles = tableRoles;

            this._data = data;
            this._log = log;
            this._dialog = dialog;
            this._dispatcher = dispatcher;
            // A DummyCellSyncService is created here instead of taking one from the caller, and it
            // is handed to every TableCellsFactory that BuildTableInt creates.
            this._cellSync = new Services.DummyCellSyncService();
            this.sourceContext = new XBRLConverterContext();
            // The tuple creator and closed-dimension manager come from the data service, so cells
            // are resolved with the same objects the data service holds.
            this.sourceContext.TupleInstanceCreator = this._data.Package.AspectTupleInstanceCreator;
            this.sourceContext.ClosedDimMembersManager = this._data.Context.ClosedDimMembersManager;
        }
        #endregion
        #region source
        private XbrlTaxonomyNet.InformationProvider sourceInformationProvider;
        public XbrlTaxonomyNet.InformationProvider SourceInformationProvider
        {
            // Created lazily on first read from the data service's taxonomy and this indexer's
            // context. Assigning null through the setter makes the next read build a new one.
            get => this.sourceInformationProvider ??= new XBRLConvetrerInformationProviderCtx(this._data.TaxonomyInfo.Taxonomy, this.SourceContext);
            set => this.sourceInformationProvider = value;
        }
        public IXBRLConverterContext sourceContext;
        public IXBRLConverterContext SourceContext { get => this.sourceContext; }
        #endregion
        #region index
        /// <summary>
        /// The field stays null until Index is first read, so direct use of it has to follow a read
        /// of Index, as IndexTable does before calling Add.
        /// </summary>
        public System.Collections.Generic.Dictionary<TableIndexerXbrlValue, System.Collections.Generic.HashSet<TableIndexerTable>> index;
        public void IndexTables()
        {
            // Clears the dictionary instead of replacing it, so references obtained earlier from
            // Index see the new contents.
            this.Index.Clear();
            foreach(var tableRole in this.tableRoles)
                this.IndexTable(tableRole);
        }
        public System.Collections.Generic.Dictionary<TableIndexerXbrlValue, System.Collections.Generic.HashSet<TableIndexerTable>> Index 
        { 
            get
            {
                if (this.index is null)
                    this.index = new System.Collections.Generic.Dictionary<TableIndexerXbrlValue, System.Collections.Generic.HashSet<TableIndexerTable>>();
                return this.index;
            }
        }
        /// <summary>
        /// Swaps in a new dictionary instead of clearing the old one, so a caller still holding the
        /// old dictionary keeps the previous results.
        /// </summary>
        private void CreateOrRefreshIndex()
        {
            this.index = new System.Collections.Generic.Dictionary<TableIndexerXbrlValue, System.Collections.Generic.HashSet<TableIndexerTable>>();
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
            // Cached combinations are reused only while the context still points at this table
            // role. IndexTable nulls the cache first to force a rebuild.
            if (ctx.AllZHeaderCombinatons is not null && ctx.SelectedTableRole == tableModel.Role)
                return ctx.AllZHeaderCombinatons;

            // Building with no z-header sets SelectedZHeaders to null, so after a rebuild the
            // check below selects the first combination as the default.
            var az = this.BuildTableInt(ip, ctx, tableModel).GetZHeaders();
            // IndexTable uses ZHeadersCount, not the returned list, to decide whether the table
            // has a z axis at all.
            ctx.ZHeadersCount = az.ZHeaders.Count;
            var hc = az.GetAllHeaderCombinatons();
            if (ctx.SelectedZHeaders is null)
                ctx.SelectedZHeaders = hc is not null ? hc.FirstOrDefault() : null;
            ctx.AllZHeaderCombinatons = hc;
            return hc;
        }
        private TableLinkbase BuildTableInt(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader = null)
        {
            // Each call overwrites the context's role, z-header, structural model and table
            // models, so the context only describes the most recently built table.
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
            // FillTable reads the z-header back from the context, which BuildTableInt has just set
            // to zHeader. A null zHeader therefore fills the table with no z selection.
            this.BuildTableInt(ip, ctx, tableModel, zHeader);
            ctx.TableLinkbaseModel.FillTable(ctx.SelectedZHeaders);
            return ctx.TableLinkbaseModel;
        }
        #endregion
        #region indexing
        public void IndexTable(TableModel tableModel)
        {
            // Parameters are refreshed, then overwritten by name with the values held by the data
            // service's taxonomy. A parameter missing from the source taxonomy is skipped by the
            // null-conditional call.
            this.SourceInformationProvider.RefreshParameters();
            foreach(var p in this._data.TaxonomyInfo.Taxonomy.Parameters)
            {
                this.SourceInformationProvider.Taxonomy.Parameters.FirstOrDefault(pp => pp.Name.Name == p.Name.Name)?.SetValue(p.GetValue(_data.TaxonomyInfo), this.SourceInformationProvider);
            }
            // The instance and the default entity and periods are copied on every call, so each
            // table is filled against the data service's current state.
            this.SourceContext.XBRLInstance = this._data.Context.XBRLInstance;
            this.SourceContext.DefEntity = this._data.Context.DefEntity;
            this.SourceContext.DefInstantPeriod = this._data.Context.DefInstantPeriod;
            this.SourceContext.DefDurationPeriod = this._data.Context.DefDurationPeriod;

            if (tableModel is { })
            {
                // The instance may have changed since the last run, so combinations are rebuilt.
                this.SourceContext.AllZHeaderCombinatons = null;
                // With no z axis the table is filled and indexed once with a null z-header.
                // Otherwise it is filled once per combination; for example, three combinations
                // give three filled tables.
                var zHeaders = this.GetZHeaders(this.SourceInformationProvider, this.SourceContext, tableModel);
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
            // Starting at the header depths skips the header rows and columns, so only body cells
            // are visited.
            for (int x = tab.HeaderYDepth; x < tab.TableLengthX; x++)
            {
                for (int y = tab.HeaderXDepth; y < tab.TableLengthY; y++)
                {
                    var cell = tab.Tab[x, y];
                    // Only value cells that have a concept and a non-empty displayed value are
                    // indexed, so empty cells never create keys.
                    if (cell is ITableCellValue tcv && tcv.ConceptRef is { } && !string.IsNullOrEmpty(tcv.UiValue))
                    {
                        // Find cell
                        var key = new TableIndexerXbrlValue(tcv.ConceptRef.Qname, tcv.ContextRef.Id, tcv.UnitRef?.Id);
                        // Reading through Index guarantees the field exists, which makes the
                        // direct use of index two lines below valid.
                        if (!this.Index.TryGetValue(key, out var tables))
                        {
                            
                            tables = new global::System.Collections.Generic.HashSet<TableIndexerTable>();
                            this.index.Add(key, tables);
                        }

                        // The entry holds role, label and z-header labels in axis order.
                        // TableIndexerTable equality ignores the label, so reaching the same role
                        // and z-headers twice adds only one entry to the set.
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
