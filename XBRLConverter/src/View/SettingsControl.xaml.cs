/*
 * Code-behind for the settings control. One constructor loads the XAML and binds the given
 * SettingsViewModel as DataContext; the parameterless one only loads the XAML. The handlers block
 * minus-key input in the leaf-count field and stop empty tooltips from opening.
 */
using System.Windows.Controls;
using System.Windows.Input;

using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Логика взаимодействия для SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        public SettingsControl(SettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public SettingsControl()
        {
            this.InitializeComponent();
        }
        private void numOfLeafsToBuildBranch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Subtract:
                case Key.OemMinus:
                    // Marking the minus keys handled stops the character from reaching the input,
                    // so a negative sign cannot be typed.
                    e.Handled = true;
                    break;
            }
        }

        private void numOfLeafsToBuildBranch_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            string toolTip = ((Control)sender).ToolTip.ToString();
            // Setting Handled to true cancels opening the tooltip when its text is empty or
            // whitespace.
            e.Handled = string.IsNullOrWhiteSpace(toolTip);
        }
    }
}
