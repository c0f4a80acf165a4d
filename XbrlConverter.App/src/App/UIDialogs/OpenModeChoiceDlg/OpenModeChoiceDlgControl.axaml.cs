/*
 * Code-behind for the Avalonia window of the open-mode dialog, which only loads its markup.
 */
using Avalonia.Controls;

namespace XbrlConverter.App.UIDialogs.OpenModeChoiceDlg
{
    public partial class OpenModeChoiceDlgControl : Window
    {
        public OpenModeChoiceDlgControl()
        {
            InitializeComponent();
        }
    }
}
