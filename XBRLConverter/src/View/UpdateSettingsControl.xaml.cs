/*
 * Code-behind for the update settings control; it only loads the XAML and sets no data context or
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace XBRLConverter.View
{
	/// <summary>
	/// Логика взаимодействия для UpdateSettingsControl.xaml
	/// </summary>
    public partial class UpdateSettingsControl : UserControl
    {
        public UpdateSettingsControl()
        {
            InitializeComponent();
        }
    }
}
