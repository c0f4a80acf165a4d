/*
 * An Avalonia window whose content comes from its XAML, which the constructor loads through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.PackagePeriodDlg
{
    public class PackagePeriodContol : Window
    {
        public PackagePeriodContol()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// If loadXaml is false, no XAML is loaded and the window has no content.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
