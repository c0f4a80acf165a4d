/*
 * Implements ITreeInformationProvider by passing taxonomy, dispatcher, dimension member and period
 * queries to a wrapped TreeInformationProvider. It builds its own tree cells factory from the
 * injected services. OpenFilterSetings always answers false, so a hypercube node that reloads its
 * children on true keeps them unchanged. OnExpandChanged is always null.
 */
using System;
using System.Collections.Generic;
using XBRLConverter.Model.Tree;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy;
using XBRLConverter.Taxonomy.Dimension;

namespace XBRLConverter.Export
{
    public class TreeExcelInformationProvider : ITreeInformationProvider
    {
        private TreeInformationProvider provider;
        private IDataService data;
        private IDialogService dialog;
        private IMediatorService mediator;
        private IDispatcherService dispatcher;
        private ICellSyncService cellSync;
        private ITreeCellsFactory cellsFactory;

        public TreeExcelInformationProvider(TreeInformationProvider provider, IDataService data, IDialogService dialog, IMediatorService mediator, 
            IDispatcherService dispatcher, ICellSyncService cellSync)
        {
            this.provider = provider;
            this.data = data;
            this.dialog = dialog;
            this.mediator = mediator;
            this.dispatcher = dispatcher;
            this.cellSync = cellSync;
        }

        public IDispatcherService DispatcherService => provider.DispatcherService;

        public ITaxonomyXBRL Taxonomy => provider.Taxonomy;

        /// <summary>
        /// Built on the first read and reused afterwards. data.Context is captured at that moment,
        /// so a context set later does not reach a factory that already exists.
        /// </summary>
        public ITreeCellsFactory CellsFactory
        {
            get
            {
                if (cellsFactory == null) cellsFactory = new TreeCellsFactory(data.Context, data, dialog, mediator, dispatcher, cellSync);

                return cellsFactory;
            }
        }

        /// <summary>
        /// A caller that invokes this without a null check gets a NullReferenceException.
        /// </summary>
        public Action OnExpandChanged => null;

        public List<DimensionMember> GetDimensionMembers(TreeHypercube hc, HypercubeDimension dim)
        {
            return provider.GetDimensionMembers(hc, dim);
        }

        public List<TreePeriod> GetPeriods()
        {
            return provider.GetPeriods();
        }

        /// <summary>
        /// The hypercube is ignored, and no dialog is shown.
        /// </summary>
        public bool OpenFilterSetings(TreeHypercube hc)
        {
            return false;
        }
    }
}
