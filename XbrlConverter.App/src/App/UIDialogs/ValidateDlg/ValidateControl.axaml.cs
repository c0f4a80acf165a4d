/*
 * Avalonia window that loads its XAML markup on construction, then looks up the grid named
 * "ValidateControlGrid" in its name scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DialogHostAvalonia;

namespace XbrlConverter.App.UIDialogs.ValidateDlg;

public class ValidateControl : Window
{
  internal DataGrid ValidateControlGrid;

  public ValidateControl()
  {
    this.InitializeComponent(true, true);
  }

  public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
  {
    if (loadXaml)
    {
      AvaloniaXamlLoader.Load(this);
    }
    this.ValidateControlGrid = this.FindNameScope()?.Find<DataGrid>("ValidateControlGrid");
  }
}
