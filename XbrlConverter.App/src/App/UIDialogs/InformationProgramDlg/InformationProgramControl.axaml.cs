using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.InformationProgramDlg
{
    public class InformationProgramControl : Window
    {
        public InformationProgramControl()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
