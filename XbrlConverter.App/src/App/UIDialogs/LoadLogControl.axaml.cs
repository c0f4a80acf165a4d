using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs;

public partial class LoadLogControl : UserControl
{
    /// <summary>
    /// Code-behind only; grids, tab binding and export commands come from the LoadLogControlViewModel
    /// DataContext.
    /// </summary>
    public LoadLogControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Read by the hosting window as its caption.
    /// </summary>
    public string WindowTitle => "Журнал загрузки";
}
