/*
 * Code-behind for the previous-periods view: it builds the XAML, then binds itself to a
 * PackagePeriodsContolViewModel that is created lazily on first access. WindowTitle and
 * WindowSizeToContent give the hosting window its caption and sizing mode.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.CommandWpf;


namespace XBRLConverter.UIDialogs
{
    /// <summary>
    /// Interaction logic for PackagePeriodsControl.xaml
    /// </summary>
    public partial class PackagePeriodsControl : UserControl
    {
        public PackagePeriodsControl()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so this view model replaces any DataContext set
            // in the XAML.
            this.DataContext = this.ViewModel;
        }
        public string WindowTitle => "Предыдущие периоды";

        private PackagePeriodsContolViewModel _viewModel = null;

        public PackagePeriodsContolViewModel ViewModel => _viewModel ?? (_viewModel = new PackagePeriodsContolViewModel());

        /// <summary>
        /// Manual keeps the host window at its own size instead of fitting the content.
        /// </summary>
        public SizeToContent WindowSizeToContent => SizeToContent.Manual;
    }
}
