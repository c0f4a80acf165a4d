/*
 * Supplies the workbook export code with report data from the shared data service: identifier,
 * period, XSD path, roles and fully built tables. Services come from the service locator through
 * field initializers, which run before the constructor body. The mediator and cell sync service
 * are dummy instances instead. GetTable and GetZHeaders each rebuild the whole table model through
 * BuildTableInt, which overwrites the table, zHeaders and Context fields. It also replaces the
 * data service's StructuralTableModel. Counters and log records track which imported values were
 * loaded or rejected.
 */
using log4net;
using LightBusinessObjects.TableLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLConverter.BL.TableViewModelPatterns;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Table.QueryModel;
using XBRLConverter.Taxonomy.Table.SyntaxClasses.XPathExpressions;
using XBRLConverter.Taxonomy.Table.DataPoints.Taxonomy;
using System.Net.Http;
using XBRLConverter.Infrastructure;
using XBRLConverter.ViewModel;
using informationProvider;
using ConcreteInterfacePoints;
using XBRLConverter.Taxonomy.Table;
using CommonServiceLocator;

namespace XBRLConverter.Model.Xlsx
{
    public class XlsxInformationProvider : IXlsxInformationProvider
    {
        private XML.xbrl_org_2014_table_model.tableModel model;
        private TLBUiModel table;
        private IList<ZLevel> zHeaders;
        private IList<XbrlReportRole> roles;
        private AspectTupleInstanceCreator tupleInstanceCreator;
        private ITaxonomyXBRL taxonomy;

        protected IConfigurationService _config = ServiceLocator.Current.GetInstance<IConfigurationService>();
        protected IDialogService _dialog = ServiceLocator.Current.GetInstance<IDialogService>();
        protected IMediatorService _mediator = new DummyMediator();
        protected ICellSyncService _cellSync = new DummyCellSyncService();
        protected IDispatcherService _dispatcher = ServiceLocator.Current.GetInstance<IDispatcherService>();
        protected ILogService _log = ServiceLocator.Current.GetInstance<ILogService>();
        protected IDataService _data = ServiceLocator.Current.GetInstance<IDataService>();
        protected IContextHelpService _help = ServiceLocator.Current.GetInstance<IContextHelpService>();
        protected MainViewModel _mvm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;

        #region Export

        /// <summary>
        /// Only the two Register methods change these here, each raising TotalVals together with
        /// its own counter. TotalVals therefore equals the sum of the other two unless a setter is
        /// used directly.
        /// </summary>
        public int TotalVals { get; set; } = 0;
        public int LoadedVals { get; set; } = 0;
        public int RejectedVals { get; set; } = 0;

        #endregion

        public XlsxInformationProvider(ITaxonomyXBRL taxonomy, AspectTupleInstanceCreator tupleInstanceCreator, IList<XbrlReportRole> roles)
        {
            this.tupleInstanceCreator = tupleInstanceCreator;
            this.taxonomy = taxonomy;
            this.roles = roles;
        }

        public ITaxonomyXBRL Taxonomy { get => taxonomy; }
        public IMediatorService Mediator { get => _mediator; }

        public string GetIdentifier()
        {
            return _data.Package.OgrnValue;
        }

        /// <summary>
        /// Turns backslashes into slashes and prefixes "http:/", so a path beginning with a
        /// backslash gets a double slash after the colon. If EntryPoint is null, the
        /// null-conditional yields null and the result is just "http:/".
        /// </summary>
        public string GetPathToXsd()
        {
            string root = "http:/";
            string extentionPath = root + _data.Package.EntryPoint?.PathToXsd.Replace(@"\", "/");

            return extentionPath;
        }

        /// <summary>
        /// Builds a new PeriodLevel from the package's current context period on every call.
        /// </summary>
        public PeriodLevel GetPeriod()
        {

            return new PeriodLevel()
            {
                PeriodStart = _data.Package.CurrentContextPeriod.StartDate,
                PeriodEnd = _data.Package.CurrentContextPeriod.EndDate
            };
        }

        public IList<XbrlReportRole> GetRoles()
        {

            // Roles passed to the constructor take precedence. Only a null field is filled, once,
            // from the taxonomy's table list, so an empty list passed in stays empty.
            if (roles == null) roles = _data.TaxonomyInfo.ListTables.Select(t => new XbrlReportRole(t.Item2, t.Item1)).ToList();

            return roles;
        }

        /// <summary>
        /// Returns a fixed value that does not depend on the loaded package.
        /// </summary>
        public string GetScheme()
        {
            return "http://www.cbr.ru";
        }

        /// <summary>
        /// Each call rebuilds the table for this role, and a null zHeader selects the first header
        /// combination.
        /// </summary>
        public TLBUiModel GetTable(string role, ZLevel zHeader, bool addAuxElements = true)
        {
            BuildTableInt(role, zHeader,addAuxElements);
            return table;
        }

        /// <summary>
        /// Builds the table with no Z selection only to list every header combination; the result
        /// is null when the table reports none.
        /// </summary>
        public IList<ZLevel> GetZHeaders(string role, bool addAuxElements = true)
        {
            BuildTableInt(role, null, addAuxElements);
            return zHeaders;
        }

        /// <summary>
        /// Builds a fresh context from the package defaults and publishes it as Context. It also
        /// replaces _data.StructuralTableModel, a side effect that every other user of the data
        /// service sees.
        /// </summary>
        private void BuildTableInt(string role, ZLevel zHeader = null, bool addAuxElements = true)
        {
            XBRLConverterContext context = new XBRLConverterContext();
            context.SelectedTable = new TableModel(role, role);
            context.SelectedZHeaders = zHeader;
            context.TupleInstanceCreator = tupleInstanceCreator;
            context.XBRLInstance = _data.Package.XBRLInstance;
            context.DefInstantPeriod = _data.Package.DefInstantPeriod;
            context.DefDurationPeriod = _data.Package.DefDurationPeriod;
            context.DefEntity = _data.Package.DefEntity;

            Context = context;

            XBRLConvetrerInformationProviderXlsx  infProvider = new XBRLConvetrerInformationProviderXlsx(_data, context, addAuxElements);
            infProvider.Taxonomy = _data.TaxonomyInfo.Taxonomy;
            SModel sModel = new SModel(infProvider, role, null);
            _data.StructuralTableModel = sModel;

            context.Filter = new TableFilter(role, false);

            model = sModel.GetTM();

            TableCellsFactory factory = new TableCellsFactory(context, _data, _dialog, _mediator, _dispatcher, _cellSync);

            table = new TLBUiModel(model, factory);

            AxisZHeaders zheaders = table.GetZHeaders();

            context.SelectedZHeaders = zHeader;


            var combinations = zheaders.GetAllHeaderCombinatons();


            // With no requested header, falls back to the first combination, or stays null if
            // there is none, and the table is filled for that selection.
            if (context.SelectedZHeaders == null) context.SelectedZHeaders = combinations?.FirstOrDefault();

            table.FillTable(context.SelectedZHeaders);

            zHeaders = combinations?.Select(t => new ZLevel(t.AxisZHeaders)).ToList();

        }

        public IXBRLConverterContext Context { get; set; }

        public void RegisterRejectedValue(string value, string sheet, string cellAddress, string comments)
        {
            TotalVals++;
            RejectedVals++;

            // Appends a record to the main view model's load log, with the raw value added to the
            // comment text.
            _mvm.LogLoadXlsx.Add(new LogLoadXlsxRecord() { SheetName = sheet, CellAddress = cellAddress, Comment = comments + " (Значение: \"" + value + ")\"" });
        }

        /// <summary>
        /// The value itself is not stored; only the counters change.
        /// </summary>
        public void RegisterLoadedValue(string value)
        {
            TotalVals++;
            LoadedVals++;
        }
    }
}
