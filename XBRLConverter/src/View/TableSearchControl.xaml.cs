using System.Windows.Controls;
using XBRLConverter.UIDialogs.TableSearchControl.ViewModel;
using XBRLConverter.UIDialogs;

namespace XBRLConverter.View
{
    /// <summary>
    /// Логика взаимодействия для TableSearchControl.xaml
    /// </summary>
    public partial class TableSearchControl : UserControl, IDlgControl<TableSearchControlViewModel>
    {
        TableSearchControlViewModel _viewModel = null;

        public TableSearchControl()
        {
            InitializeComponent();
            // The getter creates the view model on first use, so the data context and the
            // IDlgControl view model are one instance.
            this.DataContext = this.ViewModel;
        }


        /// <summary>
        /// Получить модель представления для текущего диалогового окна
        /// </summary>
        public TableSearchControlViewModel ViewModel
        {
            get => _viewModel ?? (_viewModel = new TableSearchControlViewModel());
        }
    }
}
