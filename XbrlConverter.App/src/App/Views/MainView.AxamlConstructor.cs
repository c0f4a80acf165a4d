using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.Views
{
    /// <summary>
    /// Main view of the aplication.
    /// </summary>
    public partial class MainView : UserControl
    {
        public MainView()
        {
            // Builds the header menus and body pages declared in MainView.axaml.
            InitializeComponent();
        }
    }
}
