/*
 * Code-behind for the taxonomy update view. The constructor loads the XAML and binds it to the
 * UpdateTaxonomiesViewModel it receives, so the view's behavior comes from that view model's
 * bindings.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Practices.ServiceLocation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using Telerik.Windows.Data;
using XBRLConverter.ViewModel;
using XBRLConverter.UIDialogs;


namespace XBRLConverter.View
{
    /// <summary>
    /// Логика взаимодействия для UpdateTaxonomies.xaml
    /// </summary>
    public partial class UpdateTaxonomies : UserControl
    {
        public UpdateTaxonomies(UpdateTaxonomiesViewModel mainVm) 
        {
            InitializeComponent();
            // The caller's view model instance itself becomes the DataContext, so the caller and
            // the view work on the same object.
            this.DataContext = mainVm;
        }

        /// <summary>
        /// Обработчик кнопки ButLoadTaxonomyReader
        /// </summary>
        private void ButLoadTaxonomyReader_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
