using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.UpdateProgramDlg
{
    public class UpdateProgramControl : Window
    {
        public UpdateProgramControl()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
