/*
 * Avalonia window whose constructor loads its XAML markup at construction, with no further logic
 * here.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.TaxonomyUpdateDlg;
public class TaxonomyUpdateControl : Window
{
#pragma warning disable CS8618
    public TaxonomyUpdateControl()
    {
        InitializeComponent();
    }
#pragma warning restore CS8618

    /// <summary>
    /// Passing false for loadXaml leaves the window without its markup-defined content.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }

}
