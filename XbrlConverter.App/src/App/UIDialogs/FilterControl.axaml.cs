/*
 * Avalonia user control whose tree view takes keyboard focus whenever its selection changes and
 * still holds items.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs
{
    public partial class FilterControl : UserControl
    {
        public FilterControl()
        {
            this.InitializeComponent();
        }

        private void treeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves focus where it was.
            if (treeView.SelectedItems.Count > 0)
            {
                treeView.Focus();
            }
        }
    }
}
