// Stands in for the HanumanInstitute.MvvmDialogs.Avalonia.MessageBox add-on (not served): AddMessageBox puts a
// factory in the dialog chain that shows MessageBoxSettings as a small modal window with the asked buttons.
// The answer is true for Yes/OK, false for No, null for Cancel or a closed window.
using Avalonia.Controls;
using Avalonia.Layout;
using HanumanInstitute.MvvmDialogs.FrameworkDialogs;
using System.Threading.Tasks;

namespace HanumanInstitute.MvvmDialogs.Avalonia.MessageBox
{
    public static class DialogFactoryExtensions
    {
        public static IDialogFactory AddMessageBox(this IDialogFactory factory) => new MessageBoxDialogFactory(factory);
    }

    public class MessageBoxDialogFactory : DialogFactoryBase
    {
        public MessageBoxDialogFactory(IDialogFactory chain = null) : base(chain)
        {
        }

        public override async Task<object> ShowDialogAsync<TSettings>(IView owner, TSettings settings)
        {
            if (settings is not MessageBoxSettings box)
            {
                return await base.ShowDialogAsync(owner, settings);
            }

            bool? answer = null;
            var window = new Window
            {
                Title = box.Title,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 300,
                MaxWidth = 700,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            void AddButton(string text, bool? value)
            {
                var button = new Button { Content = text, MinWidth = 80, Margin = new global::Avalonia.Thickness(5) };
                button.Click += (_, _) => { answer = value; window.Close(); };
                buttons.Children.Add(button);
            }
            switch (box.Button)
            {
                case MessageBoxButton.YesNo:
                    AddButton("Да", true);
                    AddButton("Нет", false);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton("Да", true);
                    AddButton("Нет", false);
                    AddButton("Отмена", null);
                    break;
                case MessageBoxButton.OkCancel:
                    AddButton("OK", true);
                    AddButton("Отмена", null);
                    break;
                default:
                    AddButton("OK", true);
                    break;
            }
            var panel = new StackPanel { Margin = new global::Avalonia.Thickness(10) };
            panel.Children.Add(new TextBlock { Text = box.Content, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap, Margin = new global::Avalonia.Thickness(5, 5, 5, 15) });
            panel.Children.Add(buttons);
            window.Content = panel;

            var ownerWindow = owner?.RefObj as Window;
            if (ownerWindow != null && ownerWindow.IsVisible)
            {
                await window.ShowDialog(ownerWindow);
            }
            else
            {
                var closed = new TaskCompletionSource<bool>();
                window.Closed += (_, _) => closed.TrySetResult(true);
                window.Show();
                await closed.Task;
            }
            return answer;
        }
    }
}
