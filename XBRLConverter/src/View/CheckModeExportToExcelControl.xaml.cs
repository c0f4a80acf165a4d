/*
 * Code-behind with two constructors: one loads the XAML and binds the given view model as data
 * context, the other only loads the XAML and leaves the data context inherited or set elsewhere.
 */
using System.Windows.Controls;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for CheckModeExportToExcelControl.xaml
    /// </summary>
    public partial class CheckModeExportToExcelControl
    {
        public CheckModeExportToExcelControl(CheckModeExportToExcelControlViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
        public CheckModeExportToExcelControl()
        {
            InitializeComponent();
        }
    }
}
