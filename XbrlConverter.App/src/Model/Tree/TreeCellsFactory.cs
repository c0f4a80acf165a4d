/*
 * Produces cell values for tree reports. Each call creates a new TreeCellValue that shares the
 * injected services and the hypercube the context holds at that moment.
 */
using XbrlConverter.Instance;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table_model;
using static XbrlConverter.Instance.InstanceValidator;

namespace XbrlConverter.Model.Tree
{
    /// <summary>
    /// TreeCellsFactory Factory method for Tree type
    /// </summary>
    public class TreeCellsFactory : ITreeCellsFactory
    {
        IXBRLConverterContext context;
        XbrlConverter.Services.IDataService data;
        XbrlConverter.Services.IDialogService dialog;
        XbrlConverter.Services.ICellSyncService cellSync;
        public TreeCellsFactory(IXBRLConverterContext context, XbrlConverter.Services.IDataService data, XbrlConverter.Services.IDialogService dialog, XbrlConverter.Services.ICellSyncService cellSync)
        {
            this.context = context;
            this.data = data;
            this.dialog = dialog;
            this.cellSync = cellSync;
        }



        /// <summary>
        /// Factory method for Tree type
        /// </summary>
        public ITableCellValue GetTableCellValue()
        {

            // context.TreeHypercube is read at call time, so cells created after the context
            // switches hypercube are bound to the new one.
            return new TreeCellValue(context, data, dialog, cellSync, context.TreeHypercube);
        }
    }
}
