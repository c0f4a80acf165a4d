/*
 * Code-behind that binds a filter view model and feeds its Axises collection straight into the
 * tree view.
 */
using System.Windows;
using System.Windows.Controls;
using XBRLConverter.ViewModel;

namespace XBRLConverter.View
{
    /// <summary>
    /// Interaction logic for FilterControl.xaml
    /// </summary>
    public partial class FilterControl : UserControl
    {
        public FilterControl(FilterViewModel mainVm)
        {
            InitializeComponent();

            DataContext = mainVm;
            radTreeView.ItemsSource = mainVm.Axises;
        }

        private void radTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus moves to the tree only while something is selected, so clearing the selection
            // doesn't take focus.
            if (radTreeView.SelectedItems.Count > 0)
                radTreeView.Focus();
        }
    }
}
