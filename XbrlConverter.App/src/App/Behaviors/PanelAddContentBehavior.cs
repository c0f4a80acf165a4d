using Avalonia;
using Avalonia.Controls;

namespace XbrlConverter.App.Behaviors
{
    /// <summary>
    /// Content on a Panel: a control the view model builds (the Z-axis selector, the table headers)
    /// shown as the panel's only child; null empties the panel.
    /// </summary>
    public class PanelAddContentBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<Control> ContentProperty =
            AvaloniaProperty.RegisterAttached<PanelAddContentBehavior, Panel, Control>("Content");

        static PanelAddContentBehavior()
        {
            ContentProperty.Changed.AddClassHandler<Panel>((panel, e) =>
            {
                panel.Children.Clear();
                if (e.NewValue is Control content)
                {
                    (content.Parent as Panel)?.Children.Remove(content);
                    panel.Children.Add(content);
                }
            });
        }

        public static Control GetContent(Panel panel) => panel.GetValue(ContentProperty);

        public static void SetContent(Panel panel, Control value) => panel.SetValue(ContentProperty, value);
    }
}
