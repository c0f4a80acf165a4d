/*
 * Supplies an XLSX import with table layouts, z-axis header combinations, the reporting period,
 * roles and identifiers, drawing most values from the shared data service's package and taxonomy
 * info. GetTable and GetZHeaders both go through BuildTableInt. That method writes the role and z
 * header into the shared Context, builds a structural model, stores it on the data service and
 * wraps the resulting table model in a TableLinkbase. The Register methods keep running counts and
 * add rejected values and error messages to the main view model's load log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;

namespace XbrlConverter.Model.Xlsx
{
    public class XlsxInformationProvider : IXlsxInformationProvider
    {
        /// <summary>
        /// Table model from the most recent BuildTableInt call; each build overwrites it.
        /// </summary>
        private tableModel model = null;

        protected IConfigurationService _config = Ioc.Default.GetService<IConfigurationService>()!;
        protected IDialogService _dialog = Ioc.Default.GetService<IDialogService>()!;
        /// <summary>
        /// Unlike the other services, this one is constructed directly instead of being resolved
        /// from the container.
        /// </summary>
        protected ICellSyncService _cellSync = new DummyCellSyncService();
        protected IDispatcherService _dispatcher = Ioc.Default.GetService<IDispatcherService>()!;
        protected ILogService _log = Ioc.Default.GetService<ILogService>()!;
        protected IDataService _data = Ioc.Default.GetService<IDataService>()!;
        protected IContextHelpService _help = Ioc.Default.GetService<IContextHelpService>()!;
        protected MainViewModel _mvm = Ioc.Default.GetService<MainViewModel>()!;

        /// <summary>
        /// Header combinations from the latest build; null before any build or when the build finds
        /// no combinations.
        /// </summary>
        private IList<ZLevel> zHeaders;

        private IList<XbrlReportRole> roles;

        private AspectTupleInstanceCreator tupleInstanceCreator;

        private ITaxonomyXBRL taxonomy;

        /// <summary>
        /// Field initializers run before this body, so _data is already resolved when Context is
        /// filled from the package. A null roles list is allowed, because GetRoles then builds the
        /// list lazily.
        /// </summary>
        public XlsxInformationProvider(ITaxonomyXBRL taxonomy, AspectTupleInstanceCreator tupleInstanceCreator, IList<XbrlReportRole> roles)

        {
            this.tupleInstanceCreator = tupleInstanceCreator;
            this.taxonomy = taxonomy;
            this.roles = roles;
            Context = new XBRLConverterContext()
            {
                TupleInstanceCreator = tupleInstanceCreator,
                XBRLInstance = _data.Package.XBRLInstance,
                DefInstantPeriod = _data.Package.DefInstantPeriod,
                DefDurationPeriod = _data.Package.DefDurationPeriod,
                DefEntity = _data.Package.DefEntity,
                ClosedDimMembersManager = _data.ClosedDimMembersManager,
            };
        }

        public ITaxonomyXBRL Taxonomy => taxonomy;

        public string GetIdentifier()
        {
            return _data.Package.OgrnValue;
        }

        public string GetPathToXsd()
        {
            // Backslashes become forward slashes, so a path "a\b.xsd" yields "http:/a/b.xsd". If
            // EntryPoint is null, the chain yields null and the result is only the prefix.
            return $"http:/{_data.Package.EntryPoint?.PathToXsd.Replace("\\", "/")}";
        }

        public PeriodLevel GetPeriod()
        {
            var result = new PeriodLevel()
            {
                PeriodStart = _data.Package.CurrentContextPeriod.StartDate,
                PeriodEnd = _data.Package.CurrentContextPeriod.EndDate,
            };

            return result;
        }

        public IList<XbrlReportRole> GetRoles()
        {
            if (roles == null)
            {
                // Each tuple's Item2 is the first constructor argument and Item1 the second. The
                // list is cached, so later calls return the same instance.
                roles = _data.TaxonomyInfo.ListTables.Select(t => new XbrlReportRole(t.Item2, t.Item1)).ToList();
            }

            return roles;
        }

        public string GetScheme()
        {
            return "http://www.cbr.ru";
        }

        public ITableLinkbase GetTable(string role, ZLevel zHeader, bool addAuxElements = true)
        {
            return BuildTableInt(role, zHeader, addAuxElements, false);
        }

        public IList<ZLevel> GetZHeaders(string role, bool addAuxElements = true)
        {
            // Called only to refresh zHeaders; with forZHeaders true, no cells are filled.
            BuildTableInt(role, null, addAuxElements, true);

            return zHeaders;
        }

        private ITableLinkbase BuildTableInt(string role, ZLevel zHeader = null, bool addAuxElements = true, bool forZHeaders = false)
        {
            // The provider created below receives this same Context, so the role and z header must
            // be set before the model is built.
            Context.SelectedTableRole = role;
            Context.SelectedZHeaders = zHeader;

            SModel st = new XbrlTaxonomyNet.Table.SModel(
                new XBRLConvetrerInformationProviderXlsx(_data.TaxonomyInfo.Taxonomy, Context, _data.TaxonomyInfo.ExpressionFactory, _data.TaxonomyInfo.ExpressionContextFactory, addAuxElements),
                role, null);

            _data.StructuralTableModel = st;

            Context.Filter = new TableFilter(role, false);

            if (forZHeaders)
            {
                // The predicate excludes the y axis, so only the axes that determine header
                // combinations are modelled.
                model = st.GetTM(p => p != Axis.y);
            }
            else 
            {
                model = st.GetTM(null);
            }

            var factory = new TableCellsFactory(Context,
                _data, _dialog,
                _dispatcher, _cellSync,
                false);

            var tableBuilder = new TableLinkbase(model, factory);

            var zh = tableBuilder.GetZHeaders();

            Context.SelectedZHeaders = zHeader;

            var combos = zh.GetAllHeaderCombinatons();

            if (Context.SelectedZHeaders == null)
            {
                // With no requested header, the first combination is used; it stays null if there
                // are no combinations.
                Context.SelectedZHeaders = combos?.FirstOrDefault();
            }

            // When only z headers are wanted, the model is built without the y axis and no cells
            // are filled.
            if (!forZHeaders)
            {
                tableBuilder.FillTable(Context.SelectedZHeaders);
            }

            // Refreshed on every build, so GetTable calls also replace the list GetZHeaders
            // returns.
            zHeaders = combos?.Select(t => new ZLevel(t.AxisZHeaders)).ToList();

            return tableBuilder;
        }

        public int TotalVals { get; set; }
        public int LoadedVals { get; set; }
        public int RejectedVals { get; set; }
        public int WarningsCount { get; set; }
        public IXBRLConverterContext Context { get; private set; }

        /// <summary>
        /// Skipped values count as rejected, but they add no warning and no log entry.
        /// </summary>
        public void RegisterSkippedValue(string value, string sheet, string cellAddress, string comments)
        {
            TotalVals++;
            RejectedVals++;
        }

        /// <summary>
        /// The logged comment ends with the raw value in quotes, e.g. comment "Bad" and value "x"
        /// give Bad (Значение: "x").
        /// </summary>
        public void RegisterRejectedValue(string value, string sheet, string cellAddress, string comments)
        {
            TotalVals++;
            RejectedVals++;
            WarningsCount++;
            _mvm.LogLoadXlsx.Add(new LogLoadXlsxRecord()
            {
                SheetName = sheet,
                CellAddress = cellAddress,
                Comment = comments + $" (Значение: \"{value}\")"
            });
        }

        public void RegisterErrorMessage(string value, string sheet, string cellAddress, string comments)
        {
            // Only the warning count changes here; TotalVals and RejectedVals stay as they are.
            WarningsCount++;
            _mvm.LogLoadXlsx.Add(new LogLoadXlsxRecord()
            {
                SheetName = sheet,
                CellAddress = cellAddress,
                Comment = comments + $" (Значение: \"{value}\")"
            });
        }

        /// <summary>
        /// Counts toward both the total and the loaded tallies, with no log entry.
        /// </summary>
        public void RegisterLoadedValue(string value)
        {
            TotalVals++;
            LoadedVals++;
        }
    }
}
