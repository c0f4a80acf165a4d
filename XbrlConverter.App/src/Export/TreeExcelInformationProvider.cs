/*
 * Wraps a TreeInformationProvider for export. Dispatcher, taxonomy, dimension members and periods
 * come from the wrapped provider. The cells factory is built lazily from the given data service,
 * there is no expand callback, and filter settings are never opened.
 */
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.Services;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.Export
{
    public class TreeExcelInformationProvider : ITreeInformationProvider
    {
        private TreeInformationProvider provider;
        private IDataService data;
        private IDialogService dialog;
        private ICellSyncService cellSync;
        private ITreeCellsFactory cellsFactory;

        public TreeExcelInformationProvider(TreeInformationProvider provider, IDataService data, IDialogService dialog, ICellSyncService cellSync)
        {
            this.provider = provider;
            this.data = data;
            this.dialog = dialog;
            this.cellSync = cellSync;
        }

        public IDispatcherService DispatcherService => provider.DispatcherService;

        public ITaxonomyXBRL Taxonomy => provider.Taxonomy;

        public ITreeCellsFactory CellsFactory
        {
            get
            {
                // Built on first read with the data service's context at that moment; later reads
                // return the cached factory even if data.Context has changed since.
                if (cellsFactory == null)
                {
                    cellsFactory = new TreeCellsFactory(data.Context, data, dialog, cellSync);
                }
                return cellsFactory;
            }
        }

        /// <summary>
        /// Returns null, so callers must check it before invoking.
        /// </summary>
        public System.Action OnExpandChanged => null!;

        public System.Collections.Generic.List<DimensionMember> GetDimensionMembers(TreeHypercube hc, HypercubeDimension dim)
        {
            return provider.GetDimensionMembers(hc, dim);
        }

        public System.Collections.Generic.List<TreePeriod> GetPeriods()
        {
            return provider.GetPeriods();
        }

        /// <summary>
        /// Returns false without showing any UI.
        /// </summary>
        public bool OpenFilterSetings(TreeHypercube hc)
        {
            return false;
        }
    }
}
