/*
 * Avalonia settings window that loads its markup and fetches the formula timeout spinner by name
 * for code in this assembly to read.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.SettingsDlg
{
    public class SettingsControl : Window
    {
        internal NumericUpDown formulaTimeout;

        public SettingsControl()
        {
            this.InitializeComponent(true, true);
        }

        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            formulaTimeout = this.FindControl<NumericUpDown>(nameof(formulaTimeout));
        }
    }
}
