/*
 * Code-behind that binds a dimensions view model and fills the tree view from its Axises
 * collection.
 */
using System.Windows;
using System.Windows.Controls;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for OpenedDimensionsControl.xaml
    /// </summary>
    public partial class OpenedDimensionsControl : UserControl
    {
        public OpenedDimensionsControl(OpenedDimensionsViewModel mainVm)
        {
            InitializeComponent();

            DataContext = mainVm;
            // ItemsSource is assigned once, not bound, so if the view model later replaces the
            // Axises object the tree keeps showing the old one.
            radTreeView.ItemsSource = mainVm.Axises;
        }

        private void radTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus is only taken when at least one item is selected.
            if (radTreeView.SelectedItems.Count>0)
                radTreeView.Focus();
        }
    }
}
