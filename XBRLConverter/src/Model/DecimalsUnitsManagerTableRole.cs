/*
 * Applies decimals and unit to the cells of one table role instead of to raw facts. It builds the
 * role's table in its own context, separate from the data service's context, and copies in the
 * instance, defaults and parameter values. It then walks every Z-axis combination, fills the table
 * for it, and sets the format and unit on each editable value cell. Built tables and combinations
 * are cached on that context and reused while the role and selected combination stay the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.Instance;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table;

namespace XBRLConverter.Model
{    
    public class DecimalsUnitsManagerTableRole : DecimalsUnitsManager
    {
        private IList<TableModel> tableRoles;
        private IDataService _data;
        private ILogService _log;
        private IDialogService _dialog;
        private IMediatorService _mediator;
        private IDispatcherService _dispatcher;
        private ICellSyncService _cellSync;
        private InformationProvider sourceInformationProvider;
        public IXBRLConverterContext sourceContext;

        public DecimalsUnitsManagerTableRole(IDataService data, ILogService log, IDialogService dialog, IMediatorService mediator, IDispatcherService dispatcher, ICellSyncService cellSync, IList<TableModel> tableRoles)
        {
            this.tableRoles = tableRoles;
            this._data = data;
            this._log = log;
            this._dialog = dialog;
            this._mediator = mediator;
            this._dispatcher = dispatcher;
            this._cellSync = cellSync;
            // A context of its own keeps the table built here apart from _data.Context, which only
            // lends its instance and defaults.
            this.sourceContext = new XBRLConverterContext();
            sourceContext.TupleInstanceCreator = _data.Package.AspectTupleInstanceCreator;
        }

        public InformationProvider SourceInformationProvider
        {
            // Created on first use over the private context.
            get => sourceInformationProvider ?? (sourceInformationProvider = new XBRLConvetrerInformationProviderCtx(_data, SourceContext));
            set
            {
                sourceInformationProvider = value;
            }
        }

        public IXBRLConverterContext SourceContext => sourceContext;

        public override void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters)
        {
            _data.Package.SetDecimalsUnitsParameters(parameters);
            // When no table carries the requested role, only the stored parameters change.
            TableModel tm = tableRoles.FirstOrDefault(p => p.Role.Equals(parameters.Role));
            if (tm != null)
            {
                ChangeDataTableLinkbase(tm, parameters);
            }
        }

        public TableLinkbase GetFilledTable(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
        {
            return FillTable(ip, ctx, tableModel, zHeader);
        }

        /// <summary>
        /// Reuses the cached combinations when they exist for this same role. Otherwise it builds
        /// the table with no Z selection, which clears the selection, records the dimension count,
        /// and makes the first combination the selection; with no Z dimensions the list is empty
        /// and the selection stays null.
        /// </summary>
        public IList<AxisZHeaderCombination> GetZHeaders(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel)
        {
            if (ctx.AllZHeaderCombinatons != null && ctx.SelectedTable.Role == tableModel.Role)
                return ctx.AllZHeaderCombinatons;
            TableLinkbase tl = BuildTableInt(ip, ctx, tableModel);
            var axisZHeaders = tl.GetZHeaders();
            ctx.ZHeadersCount = axisZHeaders.ZHeaders.Count;
            List<AxisZHeaderCombination> headerCombinations = axisZHeaders.GetAllHeaderCombinatons();
            if (ctx.SelectedZHeaders == null)
                ctx.SelectedZHeaders = headerCombinations != null ? headerCombinations.FirstOrDefault() : null;
            ctx.AllZHeaderCombinatons = headerCombinations;
            return headerCombinations;
        }

        /// <summary>
        /// The cached table is returned only when the role matches and the requested combination is
        /// the very same object as the selected one, since == here compares references. Otherwise
        /// the structural model and linkbase are rebuilt and the selection is recorded on ctx.
        /// </summary>
        private TableLinkbase BuildTableInt(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader = null)
        {
            if (ctx.TableLinkbaseModel != null && ctx.SelectedTable.Role == tableModel.Role &&
                ctx.SelectedZHeaders == zHeader)
            {
                return ctx.TableLinkbaseModel;
            }
            ctx.SelectedTable = tableModel;
            ctx.SelectedZHeaders = zHeader;

            var stm = new XBRLConverter.Taxonomy.Table.SModel(ip, tableModel.Role, null);
            ctx.StructuralTableModel = stm;
            ctx.TableModel = stm.GetTM();

            TableCellsFactory tcf = new TableCellsFactory(ctx, _data, _dialog, _mediator, _dispatcher, _cellSync);
            ctx.TableLinkbaseModel = new TableLinkbase(ctx.TableModel, tcf);
            return ctx.TableLinkbaseModel;
        }

        private TableLinkbase FillTable(IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
        {
            // Ensures ctx holds the table for this role and combination before filling it with the
            // combination just recorded.
            BuildTableInt(ip, ctx, tableModel, zHeader);
            ctx.TableLinkbaseModel.FillTable(ctx.SelectedZHeaders);
            return ctx.TableLinkbaseModel;
        }

        public void ChangeDataTableLinkbase(TableModel tableModel, DecimalsUnitsParameters parameters)
        {
            // Refreshes the source provider's parameters and copies the current values across by
            // local name, so the table built here uses the same parameter values as the main
            // taxonomy; parameters the source lacks are skipped.
            SourceInformationProvider.RefreshParameters();
            foreach (Parameter p in _data.TaxonomyInfo.Taxonomy.Parameters)
            {
                Parameter sourceParameter = SourceInformationProvider.Taxonomy.Parameters.FirstOrDefault(pp => pp.Name.Name == p.Name.Name);
                if (sourceParameter != null)
                    sourceParameter.SetValue(p.GetValue(null), SourceInformationProvider.InstanceDocument);
            }
            SourceContext.XBRLInstance = _data.Context.XBRLInstance;
            SourceContext.DefEntity = _data.Context.DefEntity;
            SourceContext.DefInstantPeriod = _data.Context.DefInstantPeriod;
            SourceContext.DefDurationPeriod = _data.Context.DefDurationPeriod;

            TableModel tbl = tableModel;
            if (tbl != null)
            {
                IList<AxisZHeaderCombination> headerCombinations = GetZHeaders(SourceInformationProvider, SourceContext, tbl);
                // With Z dimensions, every combination is filled and updated in turn; without them
                // the single table is processed once with a null combination.
                if (SourceContext.ZHeadersCount > 0)
                {
                    foreach (var zHeader in headerCombinations)
                    {
                        ChangeDataTable(tbl, zHeader, parameters);
                    }
                }
                else
                    ChangeDataTable(tbl, null, parameters);
            }
        }

        private void ChangeDataTable(TableModel tableModel, AxisZHeaderCombination zHeader, DecimalsUnitsParameters parameters)
        {
            TableLinkbase tl = GetFilledTable(SourceInformationProvider, SourceContext, tableModel, zHeader);
            Unit u = GetUnit(_data, parameters);
            // Both indexes start past the header depth, so only body cells are visited.
            for (int i = tl.HeaderYDepth; i < tl.TableLengthX; i++)
            {
                for (int j = tl.HeaderXDepth; j < tl.TableLengthY; j++)
                {
                    var c = tl.Tab[i, j] as ITableCellValue;
                    // Only editable value cells bound to a concept and already holding text are
                    // changed, so empty cells keep their format. Non-numeric concepts match no
                    // case and are left as they are.
                    if (c is not null && c.ConceptRef is not null && c.Editable && !string.IsNullOrEmpty(c.UiValue))
                    {
                        DataType dt = GetDataType(c.ConceptRef.Type);
                        switch (dt)
                        {
                            case DataType.Monetary:
                                c.FormatValue = parameters.DecimalsMonetary;
                                c.UnitRef = u;
                                break;
                            case DataType.Shares:
                                c.FormatValue = parameters.DecimalsShares;
                                break;
                            case DataType.Pure:
                                c.FormatValue = parameters.DecimalsPure;
                                break;
                            case DataType.Integer:
                                c.FormatValue = parameters.DecimalsInteger;
                                break;
                        }
                    }
                }
            }
        }
    }
}
