/*
 * Builds the table's header cells, value cells and Z-axis header objects, handing each new object
 * the context and services this factory received when it was constructed, plus the same
 * message-processing flag.
 */
using System.Collections.Concurrent;


using Avalonia.Controls;

using XbrlConverter.Services;

namespace XbrlConverter.Model
{
    public class TableCellsFactory : ITableCellsFactory
    {
        private IXBRLConverterContext context;
        private IDataService data;
        private IDialogService dialog;
        private IDispatcherService dispatcher;
        private ICellSyncService cellSync;
        /// <summary>
        /// Defaults to false and is passed on unchanged to every object this factory creates.
        /// </summary>
        private bool processMessages;
        public TableCellsFactory(IXBRLConverterContext context, IDataService data, IDialogService dialog, IDispatcherService dispatcher, ICellSyncService cellSync, bool processMessages = false)
        {
            this.context = context;
            this.data = data;
            this.dialog = dialog;
            this.dispatcher = dispatcher;
            this.cellSync = cellSync;
            this.processMessages = processMessages;
        }

        public ITableCellHeader GetTableCellHeader(TableCellItemTypeEnum tableCellItemType)
        {
            // Header cells get the dispatcher but not the cell-sync service, unlike value cells.
            return new TableCellHeader(context, data, dialog, dispatcher, tableCellItemType, processMessages);
        }

        public ITableCellValue GetTableCellValue()
        {
            // Value cells get the cell-sync service but no dispatcher.
            return new TableCellValue(context, data, dialog, cellSync, processMessages);
        }

        public AxisZHeaders GetAxisZHeaders()
        {
            // Every call returns a new instance, and nothing is cached.
            return new AxisZHeaders(context, data, dialog, dispatcher, processMessages);
        }

        public AxisZHeader GetAxisZHeader()
        {
            return new AxisZHeader(context, data, dialog, dispatcher, processMessages);
        }
    }
}
