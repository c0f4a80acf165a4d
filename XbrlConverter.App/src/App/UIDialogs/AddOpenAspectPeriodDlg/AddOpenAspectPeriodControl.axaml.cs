/*
 * Avalonia window that loads its XAML layout and keeps five named controls from it: instant or
 * duration radio buttons and their date pickers.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.AddOpenAspectPeriodDlg
{
  public class AddOpenAspectPeriodControl : Window
  {
    public AddOpenAspectPeriodControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Field lookups run even when loadXaml is false, so they only find controls already in the
    /// tree.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
    {
      if (loadXaml)
      {
        AvaloniaXamlLoader.Load(this);
      }
      rbInstant = this.FindControl<RadioButton>("rbInstant");
      tbInstantDate = this.FindControl<CalendarDatePicker>("tbInstantDate");
      rbDuration = this.FindControl<RadioButton>("rbDuration");
      d1 = this.FindControl<CalendarDatePicker>("d1");
      d2 = this.FindControl<CalendarDatePicker>("d2");
    }

    internal RadioButton rbInstant;
    internal CalendarDatePicker tbInstantDate;
    internal RadioButton rbDuration;
    internal CalendarDatePicker d1;
    internal CalendarDatePicker d2;
  }
}
