using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.CsvXmlValidationDlg;

/// <summary>
/// Window of CsvXmlValidationDlgViewModel.
/// </summary>
public class CsvXmlValidationDlg : Window
{
  public CsvXmlValidationDlg()
  {
    AvaloniaXamlLoader.Load(this);
  }
}
