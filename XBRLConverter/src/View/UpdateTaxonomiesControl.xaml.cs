/*
 * Code-behind for the taxonomies update control that only loads its XAML; no data context is set
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using XBRLConverter.UIDialogs;

namespace XBRLConverter.View
{
    /// <summary>
    /// Логика взаимодействия для UpdateTaxonomiesControl.xaml
    /// </summary>
    public partial class UpdateTaxonomiesControl : UserControl
    {
        public UpdateTaxonomiesControl()
        {
            InitializeComponent();
        }
    }
}
