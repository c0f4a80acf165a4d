/*
 * Backs a user control that builds itself from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.Views
{
    public class BusyIndicator : UserControl
    {
        public BusyIndicator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing false skips loading, leaving the control without its markup.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
