using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace XbrlConverter.App.UIDialogs.OpenDimensionsDlg
{
    /// <summary>
    /// Window of InputBoxViewModel: a prompt, one text field, OK and Cancel.
    /// </summary>
    public class InputBox : Window
    {
        public InputBox()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
