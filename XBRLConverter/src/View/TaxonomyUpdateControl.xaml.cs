/*
 * Taxonomy update control whose DataContext is a new TaxonomyController. Pressing Escape over the
 * busy indicator calls StopCommandExecute. On load it reads the taxonomy configuration section and
 * starts a taxonomy update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Configuration;
using XBRLConverter.Config;
using XBRLConverter.Model;

namespace XBRLConverter.View
{
	/// <summary>
	/// Логика взаимодействия для TaxonomyUpdateControl.xaml
	/// </summary>
	public partial class TaxonomyUpdateControl : UserControl
	{
		public TaxonomyUpdateControl()
		{
			InitializeComponent();
            this.DataContext = new TaxonomyController(); 
		}

        private void RadBusyIndicator_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is handled here. The cast expects the DataContext to still be the
            // TaxonomyController set in the constructor.
            if (e.Key == Key.Escape)
            {
                ((TaxonomyController)DataContext).StopCommandExecute();
            }
        }

        /// <summary>
        /// Эмуляция клика по кнопке Обновить.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Opens the executable's own configuration and reads the URL from the
            // taxonomiesGroup/Taxonomies section.
            Configuration configManager = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            TaxonomyDescriptionSection taxonomyConfig = (TaxonomyDescriptionSection)configManager.GetSection("taxonomiesGroup/Taxonomies");
            string url = taxonomyConfig.Url;

            // Any exception from UpdateTaxonomies is swallowed, so a failed update on load shows
            // no error.
            try
            {
                TaxonomyController.UpdateTaxonomies();
            }
            catch { }
        }
	}
}
