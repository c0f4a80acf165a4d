/*
 * Code-behind for the decimal/precision editor. The main constructor binds the given view model as
 * DataContext, the parameterless one leaves DataContext unset here, and a key handler stops a
 * minus sign from being typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for DecimalPrecisionControl.xaml
    /// </summary>
    public partial class DecimalPrecisionControl : UserControl
    {
        public DecimalPrecisionControl(DecimalPrecisionViewModel mainVm)
        {
            this.InitializeComponent();

            this.DataContext = mainVm;
        }

        public DecimalPrecisionControl()
        {
            this.InitializeComponent();
        }

        private void ForPrecision_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Both the main-row minus key and the numpad subtract key are swallowed.
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                e.Handled = true;
            }
        }
    }
}
