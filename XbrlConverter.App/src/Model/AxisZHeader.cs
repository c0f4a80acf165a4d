/*
 * Holds the choices for one Z-axis header and the one currently chosen. Setting the selection
 * raises a property change so that bound controls refresh. The open-aspect node id follows the
 * chosen item and is null while nothing is chosen.
 */
using System.Collections.ObjectModel;

namespace XbrlConverter.Model
{
    public class AxisZHeader : TableCellHeader
    {
        private ObservableCollection<AxisZ> _zHeaders;
       
        public AxisZHeader(IXBRLConverterContext context, XbrlConverter.Services.IDataService data, XbrlConverter.Services.IDialogService dialog, XbrlConverter.Services.IDispatcherService dispatcher, bool processMessages)               
            : base(context, data, dialog, dispatcher, TableCellItemTypeEnum.HeaderZ, processMessages)
        {

        }

        /// <summary>
        /// Created on first read, so callers never get null and can add choices straight away.
        /// </summary>
        public ObservableCollection<AxisZ> ZHeaders
        {
            get {
                if (_zHeaders == null)
                {
                    _zHeaders = new ObservableCollection<AxisZ>();                    
                }
                return _zHeaders;
            }
        }

        private AxisZ _selectedZHeader;
        public AxisZ SelectedZHeader 
        {
            get{return _selectedZHeader; } 
            set {
                _selectedZHeader = value;
                // The combo box built for this header in AxisZHeaders binds its selected value to
                // this property.
                OnPropertyChanged("SelectedZHeader");
            }
        }

        public override string IdOpenAspectNode => SelectedZHeader?.IdOpenAspectNode;
    }
}
