/*
 * Code-behind that loads the control's XAML and sets the supplied period view model as its data
 * context.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for PackagePeriodControl.xaml
    /// </summary>
    public partial class PackagePeriodControl : UserControl
    {
        public PackagePeriodControl(PackagePeriodControlViewModel mainVm)
        {
            InitializeComponent();
            DataContext = mainVm;
        }
    }
}
