/*
 * Loads the control's XAML, then looks up the named tab control and list box and stores them in
 * fields for code access.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;

namespace XbrlConverter.App.UIDialogs;

public class DocControl : UserControl
{
    internal TabControl RadTabControlDoc;
    internal ListBox DocListView;

    public DocControl()
    {
        this.InitializeComponent();
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        this.RadTabControlDoc = this.FindNameScope()?.Find<TabControl>("RadTabControlDoc");
        this.DocListView = this.FindNameScope()?.Find<ListBox>("DocListView");
    }
}
