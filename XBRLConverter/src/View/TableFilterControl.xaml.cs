/*
 * Table filter control that lazily creates its own view model and binds to it. It moves keyboard
 * focus to the tree view when items are selected and exposes a fixed window title.
 */
using System.Windows.Controls;

namespace XBRLConverter.View
{
	/// <summary>
	/// Логика взаимодействия для TableFilterControl.xaml
	/// </summary>
    public partial class TableFilterControl : UserControl
    {
        public TableFilterControl()
        {
            InitializeComponent();
            // Reading ViewModel here creates the instance, so the DataContext and later ViewModel
            // reads refer to the same object.
            DataContext = ViewModel;
        }

        private void radTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Focus moves only when at least one item is selected; clearing the selection leaves
            // focus where it was.
            if (radTreeView.SelectedItems.Count > 0)
                radTreeView.Focus();
        }


        public object WindowTitle
        {
            get
            {
                return "Фильтр таблицы";
            }
        }

        private XBRLConverter.UIDialogs.TableFilterControl.ViewModel.TableFilterControlViewModel _viewModel = null;
        public XBRLConverter.UIDialogs.TableFilterControl.ViewModel.TableFilterControlViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new XBRLConverter.UIDialogs.TableFilterControl.ViewModel.TableFilterControlViewModel();
                }
                return _viewModel;
            }

        }
    }
}
