/*
 * Code-behind for the table filter view: it builds the XAML, binds itself to a lazily created
 * TableFilterControlViewModel, and moves keyboard focus to the Telerik tree view whenever that
 * tree's selection is non-empty. WindowTitle gives the hosting window its caption.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.CommandWpf;
using Telerik.Windows.Controls;

namespace XBRLConverter.UIDialogs
{
    /// <summary>
    /// Interaction logic for TableFilterControl.xaml
    /// </summary>
    public partial class TableFilterControl : UserControl
    {
        public TableFilterControl()
        {
            InitializeComponent();
            this.DataContext = this.ViewModel;
        }
        private void radTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus moves only while at least one item is selected, so clearing the selection
            // leaves focus where it is.
            if ((radTreeView.SelectedItems).Count > 0)
                radTreeView.Focus();
        }

        public object WindowTitle => "Фильтр таблицы";
        private TableFilterControlViewModel _viewModel = null;
        public TableFilterControlViewModel ViewModel => _viewModel ?? (_viewModel = new TableFilterControlViewModel());
    }
}
