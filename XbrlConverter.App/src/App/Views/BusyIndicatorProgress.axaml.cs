/*
 * Backs a user control that fills itself from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.Views
{
    public class BusyIndicatorProgress : UserControl
    {
        public BusyIndicatorProgress()
        {
            // Uses the default argument, so the markup always loads here.
            InitializeComponent();
        }

        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
