/*
 * Avalonia user control with no logic of its own; its layout comes from the paired XAML markup.
 */
using Avalonia.Controls;

namespace XbrlConverter.App.UIDialogs.DecimalsUnitsDlg
{
    public partial class DecimalsUnitsTable : UserControl
    {
#pragma warning disable IDE0051
        public DecimalsUnitsTable()
        {
            // Builds the control tree from that XAML; it must run before the control is shown.
            InitializeComponent();
        }
#pragma warning restore IDE0051
    }
}
