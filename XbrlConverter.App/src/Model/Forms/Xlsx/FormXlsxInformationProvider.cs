/*
 * Supplies form data for XLSX conversion from services resolved through the Ioc container and from
 * the current package in the data service. GetTable and GetZHeaders both run BuildTableInt, which
 * creates a new converter context and structural model and then builds and fills a TableLinkbase.
 * It stores the table, the Z header levels and the context in this instance, and the structural
 * model in the data service. Each call overwrites what the previous call stored. The Register
 * methods count loaded and rejected values and add records to the main view model's XLSX load log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommunityToolkit.Mvvm.DependencyInjection;
using TaxonomyReader;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model.Xlsx;
using XbrlConverter.Services;

namespace XbrlConverter.Model.Forms.Xlsx;

public class FormXlsxInformationProvider : IFormXlsxInformationProvider
{
    XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.tableModel model;

    //основная модель таблицы
    TableLinkbase table;

    //для этого формата подходит только одно табличное представление данных, а так же один заголовок "z"
    IList<ZLevel> zHeaders;
    IList<XbrlReportRole> roles;

    //создатель множества фактов одного аспекта
    AspectTupleInstanceCreator tupleInstanceCreator;

    //внесистемная таксономия
    ITaxonomyXBRL taxonomy;

    /// <summary>
    /// The container is queried when the instance is created, so the services must be registered
    /// before that. The ! only suppresses the nullable warning and does not check for null.
    /// </summary>
    protected IConfigurationService _config = Ioc.Default.GetService<IConfigurationService>()!;
    protected IDialogService _dialog = Ioc.Default.GetService<IDialogService>()!;
    protected ICellSyncService _cellSync = new DummyCellSyncService();
    protected IDispatcherService _dispatcher = Ioc.Default.GetService<IDispatcherService>()!;
    protected ILogService _log = Ioc.Default.GetService<ILogService>()!;
    protected IDataService _data = Ioc.Default.GetService<IDataService>()!;
    protected IContextHelpService _help = Ioc.Default.GetService<IContextHelpService>()!;
    protected MainViewModel _mvm = Ioc.Default.GetService<MainViewModel>()!;

    public FormXlsxInformationProvider(ITaxonomyXBRL taxonomy, AspectTupleInstanceCreator tupleInstanceCreator)
    {
        this.tupleInstanceCreator = tupleInstanceCreator;
        this.taxonomy = taxonomy;
    }

    public ITaxonomyXBRL Taxonomy
    {
        get
        {
            return taxonomy;
        }
    }
    public string GetIdentifier()
    {
        return _data.Package.OgrnValue!;
    }

    public string GetPathToXsd()
    {
        return "http:/" + _data.Package.EntryPoint?.PathToXsd.Replace(@"\", "/");
    }

    public PeriodLevel GetPeriod()
    {
        // Builds a new PeriodLevel on each call from the package's current context period.
        return new PeriodLevel() { PeriodStart = _data.Package.CurrentContextPeriod.StartDate, PeriodEnd = _data.Package.CurrentContextPeriod.EndDate };
    }

    public string GetScheme()
    {
        return "http://www.cbr.ru";
    }

    /// <summary>
    /// Rebuilds the whole table for the role and returns it filled for zHeader, or for the first Z
    /// combination when zHeader is null.
    /// </summary>
    public TableLinkbase GetTable(string role, ZLevel zHeader, bool addAuxElements = true)
    {
        //формирование таблицы
        BuildTableInt(role, zHeader, addAuxElements);
        return table;
    }

    /// <summary>
    /// Builds the table only to list its Z combinations. The returned list is null when the table
    /// yields no combinations.
    /// </summary>
    public IList<ZLevel> GetZHeaders(string role, bool addAuxElements = true)
    {
        //формирование таблицы
        BuildTableInt(role, null, addAuxElements);
        return zHeaders;
    }

    /// <summary>
    /// Формирование таблицы
    /// </summary>
    /// <param name="role"></param>
    /// <param name="zHeader"></param>
    private void BuildTableInt(string role, ZLevel zHeader = null, bool addAuxElements = true)
    {
        //контекст взаимодействия конвертера
        XBRLConverterContext context = new()
        {
            SelectedTableRole = role, //выбранная роль
            SelectedZHeaders = zHeader, //заголовок
            TupleInstanceCreator = tupleInstanceCreator //создатель множества фактов
        };

        //установка значений
        context.XBRLInstance = _data.Package.XBRLInstance;
        context.DefInstantPeriod = _data.Package.DefInstantPeriod;
        context.DefDurationPeriod = _data.Package.DefDurationPeriod;
        context.DefEntity = _data.Package.DefEntity;
        context.ClosedDimMembersManager = _data.ClosedDimMembersManager;

        Context = context;

        //информационный провайдер
        XBRLConvetrerInformationProviderXlsx xbrlConvetrerInformationProvider = new(_data.TaxonomyInfo.Taxonomy, context, _data.TaxonomyInfo.ExpressionFactory, _data.TaxonomyInfo.ExpressionContextFactory, addAuxElements);
        xbrlConvetrerInformationProvider.Taxonomy = _data.TaxonomyInfo.Taxonomy;

        //модель структурных таблиц
        SModel structuralTableModel = new(xbrlConvetrerInformationProvider, role);
        _data.StructuralTableModel = structuralTableModel;

        context.Filter = new TableFilter(role, false);

        model = structuralTableModel.GetTM(); //получение модели

        TableCellsFactory cellsFactory = new(context, _data, _dialog, _dispatcher, _cellSync);

        table = new TableLinkbase(model, cellsFactory);

        // Нужно только для отрисовки ошибок в плохо сформированных (на вход подается модель без zHeaders)
        AxisZHeaders headers = table.GetZHeaders();

        // Downloading first matrix
        context.SelectedZHeaders = zHeader;

        var combos = headers.GetAllHeaderCombinatons();
        // When no Z header is requested, the first combination is used. If combos is null, the
        // selection stays null and FillTable receives null.
        if (context.SelectedZHeaders == null)
        {
            context.SelectedZHeaders = combos?.FirstOrDefault();
        }

        table.FillTable(context.SelectedZHeaders);
        // Creates one ZLevel per header combination, in the order GetAllHeaderCombinatons returns
        // them.
        zHeaders = combos?.Select(t => new ZLevel(t.AxisZHeaders)).ToList();
    }

    public int TotalVals { get; set; }

    public int LoadedVals { get; set; }

    public int RejectedVals { get; set; }

    public IXBRLConverterContext Context { get; set; }

    /// <summary>
    /// Counts the value as both processed and rejected, and logs the sheet, cell address and
    /// comment with the value in quotes. As long as only these methods change the counters,
    /// TotalVals equals LoadedVals plus RejectedVals.
    /// </summary>
    public void RegisterRejectedValue(string value, string sheet, string cellAddress, string comments)
    {
        TotalVals++;
        RejectedVals++;
        _mvm.LogLoadXlsx.Add(new LogLoadXlsxRecord { SheetName = sheet, CellAddress = cellAddress, Comment = comments + " (Значение: \"" + value + "\")" });
    }

    /// <summary>
    /// Logs in the same way as RegisterRejectedValue but leaves all counters unchanged.
    /// </summary>
    public void RegisterErrorMessage(string value, string sheet, string cellAddress, string comments)
    {
        _mvm.LogLoadXlsx.Add(new LogLoadXlsxRecord { SheetName = sheet, CellAddress = cellAddress, Comment = comments + " (Значение: \"" + value + "\")" });
    }

    /// <summary>
    /// Only the counters change; nothing is logged.
    /// </summary>
    public void RegisterLoadedValue(string value)
    {
        TotalVals++;
        LoadedVals++;
    }

    public System.DateTime GetReportDate()
    {
        // Данные в share зачастую заполняются только при однонаправленном конвертировании, что для нас недостаточно
        return _data.Package.GetEndPeriodDateForPackage();
    }

    public IList<string> GetOpenAxisMembers(XmlQualifiedName openAxisQname)
    {
        // The first opened dimension whose qualified name equals openAxisQname supplies the member
        // display names. An axis with no match gives an empty list.
        HycDimensionExt? dim = _data.Package.OpenedDimensions.Where(p => p.Qname.Equals(openAxisQname)).FirstOrDefault();
        if (dim != null)
        {
            return dim.Domains.Select(p => p.DisplayName).ToList();
        }
        return new List<string>();
    }
}
