/*
 * Builds tables for taxonomy roles and caches one table model per role. The constructor prepares a
 * separate source context: a fresh instance, a tuple creator, and the closed-dimension manager,
 * default entity and default periods copied from the data service. It then copies the taxonomy's
 * parameter values, by name, into a lazily created information provider. Building a table writes
 * the role, selected z-header, structural model, table model and linkbase onto the context. So
 * GetZHeaders and FillTable share that context state, and each call overwrites what the previous
 * build left there.
 */
using System.Collections.Generic;
using System.Linq;

using XbrlConverter.Instance;
using XbrlConverter.Services;

using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.Model
{
    public class TableStaticModels
    {
        /// <summary>
        /// Cache keyed by role; an entry is added once and never replaced.
        /// </summary>
        private Dictionary<string, TableStaticModel> roleToModelDict = new Dictionary<string, TableStaticModel>();
        private IDataService _data;
        private IDialogService _dialog;
        private IDispatcherService _dispatcher;
        private ICellSyncService _cellSync;

        private InformationProvider sourceInformationProvider;
        public IXBRLConverterContext sourceContext;

        public TableStaticModels(IDataService data, IDialogService dialog, IDispatcherService dispatcher)
        {
            _data = data;
            _dialog = dialog;
            _dispatcher = dispatcher;
            _cellSync = new DummyCellSyncService();

            // The context must exist before SourceInformationProvider is first read below, because
            // the provider is built with SourceContext.
            sourceContext = new XBRLConverterContext();
            SourceContext.XBRLInstance = new XbrlConverter.Instance.Instance();
            SourceContext.TupleInstanceCreator = new AspectTupleInstanceCreator(_data.TaxonomyInfo.Taxonomy, SourceContext.XBRLInstance);
            SourceContext.ClosedDimMembersManager = _data.Context.ClosedDimMembersManager;
            SourceContext.DefEntity = _data.Context.DefEntity;
            SourceContext.DefInstantPeriod = _data.Context.DefInstantPeriod;
            SourceContext.DefDurationPeriod = _data.Context.DefDurationPeriod;

            SourceInformationProvider.RefreshParameters();

            foreach (Parameter dp in _data.TaxonomyInfo.Taxonomy.Parameters)
            {
                // Only parameters whose names match are set; a taxonomy parameter with no
                // counterpart in the provider is skipped.
                SourceInformationProvider.Taxonomy.Parameters.FirstOrDefault(pp => pp.Name.Name == dp.Name.Name)?.
                    SetValue(dp.GetValue(_data.TaxonomyInfo), SourceInformationProvider);
            }
        }

        /// <summary>
        /// For a role not yet cached, this builds the table once in GetZHeaders to learn the z-axis
        /// headers, then rebuilds it in FillTable to fill it. When there are z-headers, only the
        /// first combination is filled, because the loop breaks after one pass. The role must not
        /// be null, since Dictionary lookups reject a null key.
        /// </summary>
        public TableStaticModel GetStaticModel(string role)
        {
            if (roleToModelDict.TryGetValue(role, out TableStaticModel model))
            {
                return model;
            }
            TableLinkbase tableLinkbase = null;
            var zHeaders = GetZHeaders(SourceInformationProvider, SourceContext, role);
            if (SourceContext.ZHeadersCount > 0)
            {
                foreach (var zHeader in zHeaders)
                {
                    tableLinkbase = FillTable(SourceInformationProvider, SourceContext, role, zHeader);
                    break;
                }
            }
            else
            {
                tableLinkbase = FillTable(SourceInformationProvider, SourceContext, role, null);
            }
            TableStaticModel m = new TableStaticModel()
            {
                Tab = tableLinkbase,
                ZHeaders = zHeaders,
            };
            roleToModelDict.Add(role, m);
            return m;
        }

        public InformationProvider SourceInformationProvider
        {
            get
            {
                if (sourceInformationProvider == null)
                {
                    sourceInformationProvider = new XBRLConvetrerInformationProviderXlsx(_data.TaxonomyInfo.Taxonomy, SourceContext, _data.TaxonomyInfo.ExpressionFactory, _data.TaxonomyInfo.ExpressionContextFactory, true);
                }
                return sourceInformationProvider;
            }
            set => sourceInformationProvider = value;
        }

        public IXBRLConverterContext SourceContext => sourceContext;

        /// <summary>
        /// Public wrapper around FillTable that lets callers supply their own information provider
        /// and context in place of the source ones.
        /// </summary>
        public TableLinkbase GetFilledTable(IInformationProvider ip, IXBRLConverterContext ctx, string role, AxisZHeaderCombination zHeader)
        {
            return FillTable(ip, ctx, role, zHeader);
        }

        /// <summary>
        /// Reuses the context's cached combinations only while they belong to the requested role.
        /// Otherwise it builds the table and stores the header count and all combinations on the
        /// context.
        /// </summary>
        public IList<AxisZHeaderCombination> GetZHeaders(IInformationProvider ip, IXBRLConverterContext ctx, string role)
        {
            if (ctx.AllZHeaderCombinatons != null && ctx.SelectedTableRole == role)
            {
                return ctx.AllZHeaderCombinatons;
            }
            var st = BuildTableInt(ip, ctx, role);
            AxisZHeaders headers = st.GetZHeaders();

            ctx.ZHeadersCount = headers.ZHeaders.Count;
            var allHeaders = headers.GetAllHeaderCombinatons();
            // BuildTableInt has just reset SelectedZHeaders to null, so this selects the first
            // combination, or null when there are none.
            ctx.SelectedZHeaders = ctx.SelectedZHeaders ?? allHeaders?.FirstOrDefault();
            ctx.AllZHeaderCombinatons = allHeaders;
            return allHeaders;
        }

        /// <summary>
        /// Overwrites the context's selected role, selected z-header, structural model, table model
        /// and linkbase model with a fresh build.
        /// </summary>
        private TableLinkbase BuildTableInt(IInformationProvider ip, IXBRLConverterContext ctx, string role, AxisZHeaderCombination zHeader = null)
        {
            ctx.SelectedTableRole = role;
            ctx.SelectedZHeaders = zHeader;
            var st = new SModel(ip, role, null);
            ctx.StructuralTableModel = st;
            ctx.TableModel = st.GetTM();
            var factory = new TableCellsFactory(ctx, _data, _dialog, _dispatcher, _cellSync);
            ctx.TableLinkbaseModel = new TableLinkbase(ctx.TableModel, factory);
            
            return ctx.TableLinkbaseModel;
        }

        private TableLinkbase FillTable(IInformationProvider ip, IXBRLConverterContext ctx, string role, AxisZHeaderCombination zHeader)
        {
            BuildTableInt(ip, ctx, role, zHeader);

            // SelectedZHeaders here is the zHeader passed in, because BuildTableInt has just set
            // it.
            ctx.TableLinkbaseModel.FillTable(ctx.SelectedZHeaders);
            return ctx.TableLinkbaseModel;
        }
    }
}
