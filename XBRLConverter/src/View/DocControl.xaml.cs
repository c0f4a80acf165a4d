using System.Windows;
using System.Windows.Controls;
using XBRLConverter.UIDialogs.DocControl;
using XBRLConverter.UIDialogs;

namespace XBRLConverter.View
{
    /// <summary>
    /// Логика взаимодействия для DocControl.xaml
    /// </summary>
    public partial class DocControl : UserControl
    {
        DocControlViewModel _viewModel = null;

        public DocControl()
        {
            InitializeComponent();
            // The getter creates the view model on first use, so DataContext and ViewModel are the
            // same instance.
            this.DataContext = this.ViewModel;
        }

        public object WindowTitle { get => "Документация"; }

        /// <summary>
        /// Получить модель представления для текущего диалогового окна
        /// </summary>
        public DocControlViewModel ViewModel
        {
            get => _viewModel ?? (_viewModel = new DocControlViewModel());
        }

    }
}
