// Stands in for DialogHost.Avalonia's DialogHost (package not served): shows Content and, while IsOpen,
// DialogContent centred over it on a dimmed layer that blocks input to the content.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace DialogHostAvalonia
{
    public class DialogHost : ContentControl
    {
        public static readonly StyledProperty<bool> IsOpenProperty =
            AvaloniaProperty.Register<DialogHost, bool>(nameof(IsOpen));

        public static readonly StyledProperty<object> DialogContentProperty =
            AvaloniaProperty.Register<DialogHost, object>(nameof(DialogContent));

        public static readonly StyledProperty<bool> CloseOnClickAwayProperty =
            AvaloniaProperty.Register<DialogHost, bool>(nameof(CloseOnClickAway));

        public static readonly StyledProperty<bool> DisableOpeningAnimationProperty =
            AvaloniaProperty.Register<DialogHost, bool>(nameof(DisableOpeningAnimation));

        public bool IsOpen { get => GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public object DialogContent { get => GetValue(DialogContentProperty); set => SetValue(DialogContentProperty, value); }
        public bool CloseOnClickAway { get => GetValue(CloseOnClickAwayProperty); set => SetValue(CloseOnClickAwayProperty, value); }
        public bool DisableOpeningAnimation { get => GetValue(DisableOpeningAnimationProperty); set => SetValue(DisableOpeningAnimationProperty, value); }

        protected override System.Type StyleKeyOverride => typeof(ContentControl);

        public DialogHost()
        {
            Template = new FuncControlTemplate<DialogHost>((host, scope) =>
            {
                var content = new ContentPresenter { Name = "PART_ContentPresenter" };
                content.Bind(ContentPresenter.ContentProperty, host.GetObservable(ContentProperty));
                content.Bind(ContentPresenter.ContentTemplateProperty, host.GetObservable(ContentTemplateProperty));
                content.RegisterInNameScope(scope);

                var dialog = new ContentPresenter { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                dialog.Bind(ContentPresenter.ContentProperty, host.GetObservable(DialogContentProperty));
                var dialogCard = new Border { Background = Brushes.White, Padding = new Thickness(16), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Child = dialog };
                var overlay = new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Child = dialogCard };
                overlay.Bind(IsVisibleProperty, host.GetObservable(IsOpenProperty));
                overlay.PointerPressed += (_, e) =>
                {
                    if (host.CloseOnClickAway && e.Source == overlay)
                    {
                        host.IsOpen = false;
                    }
                };

                var panel = new Panel();
                panel.Children.Add(content);
                panel.Children.Add(overlay);
                return panel;
            });
        }
    }
}
