/*
 * Holds one Z-axis dimension of a table header: the values a user can pick from and the value
 * currently picked. The picked value is reported through property-change notification. Its
 * open-aspect node id becomes this header's own, so the header has no id until a value is chosen.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using XBRLConverter.Services;
using XBRLConverter.Taxonomy.Table;
using XBRLConverter.Taxonomy;
using GalaSoft.MvvmLight.CommandWpf;

namespace XBRLConverter.Model
{
    public class AxisZHeader : TableCellHeader
    {
        private ObservableCollection<AxisZ> _zHeaders = null;
        private AxisZ _selectedZHeader = null;

        public AxisZHeader(IXBRLConverterContext context, IDataService data, IDialogService dialog, IMediatorService mediator, IDispatcherService dispatcher) :
            base(context, data, dialog, mediator, dispatcher, TableCellItemTypeEnum.HeaderZ)
        {
        }

        public ObservableCollection<AxisZ> ZHeaders
        {
            get
            {
                if (_zHeaders == null)
                {
                    _zHeaders = new ObservableCollection<AxisZ>();
                }
                return _zHeaders;
            }
        }
        public AxisZ SelectedZHeader
        {
            get => _selectedZHeader;
            // Raises the change notice on every set, even when the same value is assigned again.
            set { _selectedZHeader = value; RaisePropertyChanged("SelectedZHeader"); }
        }

        public override string IdOpenAspectNode => SelectedZHeader?.IdOpenAspectNode;
    }
}
