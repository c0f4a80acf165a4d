/*
 * Loads the main window's XAML markup through Avalonia's loader on construction.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.Views
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage] // Avalonia UI XAML.
    public class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passing false for loadXaml skips loading, leaving the window without its markup-defined
        /// content.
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
