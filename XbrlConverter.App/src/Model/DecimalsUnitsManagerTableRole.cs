/*
 * Re-applies a report's decimals and unit settings to the cells of one table role.
 * ChangeDecimalsAndUnit stores the parameters in the package and finds the TableModel with the
 * matching Role. It then calls ChangeDataTableLinkbase, which copies taxonomy parameter values,
 * the instance, the entity and the default periods from the data service into this manager's own
 * context. Next it enumerates the z-header combinations and builds and fills the table once for
 * each of them, or once with null when there are none. Every editable, non-empty value cell then
 * gets the decimals for its data type, and monetary cells also get the unit. The context is shared
 * state: BuildTableInt writes the role, z-header selection, structural model, table model and
 * linkbase into it, and GetZHeaders reads its cached combinations back.
 */
using Avalonia.Controls;
using XbrlConverter.Instance;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Services;

namespace XbrlConverter.Model;

/// <summary>
/// Изменение единиц измерения и округления для роли таблицы
/// </summary>
public class DecimalsUnitsManagerTableRole : DecimalsUnitsManager
{
    /// <summary>
    /// Table models searched by Role in ChangeDecimalsAndUnit; a role with no entry here changes
    /// only the package parameters.
    /// </summary>
    IList<TableModel> tableRoles;

    private IDataService _data;
    private ILogService _log;
    private IDialogService _dialog;
    private IDispatcherService _dispatcher;
    private ICellSyncService _cellSync;

    #region свойства для сборки таблиц
    /// <summary>
    /// Backing field for SourceInformationProvider, created lazily on first read.
    /// </summary>
    XbrlTaxonomyNet.InformationProvider sourceInformationProvider;

    /// <summary>
    /// Created once in the constructor and used for every build here, so cached z-header
    /// combinations and the current selection carry over from one call to the next.
    /// </summary>
    public IXBRLConverterContext sourceContext;
    #endregion

    /// <summary>
    /// The constructor gives this manager a table-building context of its own rather than the one
    /// in _data.Context. Only the tuple creator, the closed-dimension manager and the table tuples
    /// (the open-axis rows) are shared with the report package.
    /// </summary>
    public DecimalsUnitsManagerTableRole(IDataService data, ILogService log, IDialogService dialog, IDispatcherService dispatcher, ICellSyncService cellSync, IList<TableModel> tableRoles)
    {
        this.tableRoles = tableRoles;
        _data = data;
        _log = log;
        _dialog = dialog;
        _dispatcher = dispatcher;
        _cellSync = cellSync;

        this.sourceContext = new XBRLConverterContext { TableTuples = this._data.Package.TableTuples };
        this.sourceContext.TupleInstanceCreator = this._data.Package.AspectTupleInstanceCreator;
        this.sourceContext.ClosedDimMembersManager = this._data.ClosedDimMembersManager; 
    }


    /// <summary>
    /// Свойства для сборки таблиц
    /// </summary>
    public XbrlTaxonomyNet.InformationProvider SourceInformationProvider
    {
        get
        {
            // Built from the taxonomy and SourceContext on first access; if the setter assigns
            // null, the next read builds a new one.
            if (sourceInformationProvider == null)
                sourceInformationProvider = new XBRLConvetrerInformationProviderCtx(this._data.TaxonomyInfo.Taxonomy, SourceContext);
            return sourceInformationProvider;
        }
        set { sourceInformationProvider = value; }
    }

    /// <summary>
    /// Контекст исходного отчета (используется при формировании таблиц)
    /// </summary>
    public IXBRLConverterContext SourceContext
    {
        get { return sourceContext; }
    }

    public override void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters)
    {
        // The parameters are stored in the package before the role lookup, so they are recorded
        // even when no table model matches.
        this._data.Package.SetDecimalsUnitsParameters(parameters);
        
        var tableModel = tableRoles.FirstOrDefault(p => p.Role.Equals(parameters.Role));
        
        if (tableModel != null)
            ChangeDataTableLinkbase(tableModel, parameters);
    }

    //Возвращает заполненную модель таблицы с учетом выбранных заголовков
    public TableLinkbase GetFilledTable(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
    {
        return FillTable(ip, ctx, tableModel, zHeader);
    }

    /// <summary>
    /// Возвращает список заголовков
    /// </summary>
    public IList<AxisZHeaderCombination> GetZHeaders(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel)
    {
        // Cache hit: the stored combinations are returned without a rebuild only while the
        // context's selected role equals this table's role, which BuildTableInt sets on every
        // build.
        if (ctx.AllZHeaderCombinatons != null && ctx.SelectedTableRole == tableModel.Role)
            return ctx.AllZHeaderCombinatons;

        // Built with no z-header so that the header structure can be read; on a cache miss
        // ZHeadersCount is updated from this build.
        var tmpTab = BuildTableInt(ip, ctx, tableModel);
        var zHeaders = tmpTab.GetZHeaders();
        // Counts the z headers, not their combinations; ChangeDataTableLinkbase reads this to
        // choose between iterating the combinations and making a single pass with null.
        ctx.ZHeadersCount = zHeaders.ZHeaders.Count;
        var allZHeaderCombinatons = zHeaders.GetAllHeaderCombinatons();

        // BuildTableInt has just set SelectedZHeaders to null, so this branch runs after every
        // rebuild and selects the first combination, or null when there are none.
        if (ctx.SelectedZHeaders == null)
            ctx.SelectedZHeaders = allZHeaderCombinatons != null ? allZHeaderCombinatons.FirstOrDefault() : null;

        ctx.AllZHeaderCombinatons = allZHeaderCombinatons;

        return allZHeaderCombinatons;
    }


    #region  Методы из StructuralTableWindow

    /// <summary>
    /// Создает структуру данных для сборки таблиц
    /// </summary>
    /// <returns>Созданная структура данных </returns>
    private TableLinkbase BuildTableInt(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader = null)
    {
        // The role and z-header selection are written into the context before the models are
        // built, together with the structural model, table model and linkbase below.
        ctx.SelectedTableRole = tableModel.Role;
        ctx.SelectedZHeaders = zHeader;
        // A new structural model is created for the role on every build; nothing from an earlier
        // build is reused.
        var stm = new SModel(ip, tableModel.Role, null);

        ctx.StructuralTableModel = stm;

        XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.tableModel tm = stm.GetTM();

        ctx.TableModel = tm;

        // The cell factory receives this context, which now carries the role, selection and table
        // model of this build.
        var tcFactory = new TableCellsFactory(ctx, _data,_dialog, _dispatcher, _cellSync);

        var tableLinkbase = new TableLinkbase(tm, tcFactory);

        ctx.TableLinkbaseModel = tableLinkbase;

        return tableLinkbase;
    }

    /// <summary>
    /// Создает структуру данных для сборки таблиц на основе явного выбранных z-measures
    /// </summary>
    /// <returns>Созданная структура данных </returns>
    private TableLinkbase FillTable(XbrlTaxonomyNet.IInformationProvider ip, IXBRLConverterContext ctx, TableModel tableModel, AxisZHeaderCombination zHeader)
    {
        // The build sets ctx.SelectedZHeaders to zHeader, so the fill below uses the combination
        // passed in.
        BuildTableInt(ip, ctx, tableModel, zHeader);

        ctx.TableLinkbaseModel.FillTable(ctx.SelectedZHeaders);

        return ctx.TableLinkbaseModel;
    }
    #endregion


    /// <summary>
    /// Изменение (пересчет) единиц измерения и округления для таблицы tableModel
    /// </summary>
    /// <param name="parameters">Параметры для пересчета</param>
    public void ChangeDataTableLinkbase(TableModel tableModel, DecimalsUnitsParameters parameters)
    {
        // Parameters are refreshed before the report's current parameter values are copied over
        // them.
        SourceInformationProvider.RefreshParameters();

       
        foreach (var p in _data.TaxonomyInfo.Taxonomy.Parameters)
        {
           
            // Parameters are matched by local name only; any parameter that has no counterpart in
            // the source provider is skipped.
            SourceInformationProvider.Taxonomy.Parameters.FirstOrDefault(pp => pp.Name.Name == p.Name.Name)?.SetValue(p.GetValue(this._data.TaxonomyInfo),SourceInformationProvider);   
        }
        
        // Copied on every call so that the private context follows the instance, entity and
        // periods currently held by the data service.
        SourceContext.XBRLInstance = _data.Context.XBRLInstance;
        SourceContext.DefEntity = _data.Context.DefEntity;
        SourceContext.DefInstantPeriod = _data.Context.DefInstantPeriod;
        SourceContext.DefDurationPeriod = _data.Context.DefDurationPeriod;

        if (tableModel != null)
        {
            var zHeaders = GetZHeaders(SourceInformationProvider, SourceContext, tableModel);

            // With z headers present, each combination is rebuilt and reformatted separately;
            // otherwise one pass is made with a null combination.
            if (SourceContext.ZHeadersCount > 0)
            {
                foreach (var zh in zHeaders)
                {
                    ChangeDataTable(tableModel, zh, parameters);
                }
            }
            else
                ChangeDataTable(tableModel, null, parameters);
        }

    }

    private void ChangeDataTable(TableModel tableModel, AxisZHeaderCombination zHeader, DecimalsUnitsParameters parameters)
    {
        
        // Each call builds and fills the whole table again for the given combination.
        var resulttable = GetFilledTable(SourceInformationProvider, SourceContext, tableModel, zHeader);

        // The unit is resolved once per combination and applied only to monetary cells.
        XbrlConverter.Instance.Unit unit = GetUnit(this._data, parameters);
        
        // The loops skip header rows and columns and index Tab[i, j]. Example: with HeaderYDepth 2
        // and TableLengthX 5, i takes the values 2, 3 and 4.
        for (int i = resulttable.HeaderYDepth; i < resulttable.TableLengthX; i++)
        {
            for (int j = resulttable.HeaderXDepth; j < resulttable.TableLengthY; j++)
            {
                // Cells without a concept, read-only cells and cells with empty UiValue are left
                // untouched.
                if (resulttable.Tab[i, j] is ITableCellValue cell && cell.ConceptRef != null 
                    && cell.Editable && !string.IsNullOrEmpty(cell.UiValue))
                {
                    // Only these four data types get new decimals; cells of any other type keep
                    // their current format and unit.
                    switch (GetDataType(cell.ConceptRef.Type))
                    {
                        case DataType.Monetary:
                            cell.FormatValue = parameters.DecimalsMonetary;
                            cell.UnitRef = unit;
                            break;
                        case DataType.Shares:
                            cell.FormatValue = parameters.DecimalsShares;
                            break;
                        case DataType.Pure:
                            cell.FormatValue = parameters.DecimalsPure;
                            break;
                        case DataType.Integer:
                            cell.FormatValue = parameters.DecimalsInteger;
                            break;
                    }
                }
            }
        }

    }
}
