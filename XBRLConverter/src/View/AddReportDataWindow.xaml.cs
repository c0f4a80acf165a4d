/*
 * Code-behind that loads the control's XAML and sets the supplied view model as the data context
 * that its bindings resolve against.
 */
using System.Windows.Controls;
using Telerik.Windows.Controls;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for AddReportDataWindow.xaml
    /// </summary>
    public partial class AddReportDataWindow : UserControl
    {
        public AddReportDataWindow(AddReportDataWindowViewModel mainVm)
        {
            InitializeComponent();
            DataContext = mainVm;
        }
    }
}
