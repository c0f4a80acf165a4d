/*
 * Avalonia user control that gets its content by loading its XAML markup when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs;

public class XbrlCsvLogControl : UserControl
{
    public XbrlCsvLogControl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Fills this instance from its matching XAML markup.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
