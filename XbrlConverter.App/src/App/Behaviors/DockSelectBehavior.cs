using Avalonia;
using Dock.Avalonia.Controls;

namespace XbrlConverter.App.Behaviors
{
    /// <summary>
    /// FocusedTab on the DockControl: the id of the document or tool to bring to the front
    /// (the view model sets it, e.g. "TableDocument"); an empty id does nothing.
    /// </summary>
    public class DockSelectBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<string> FocusedTabProperty =
            AvaloniaProperty.RegisterAttached<DockSelectBehavior, DockControl, string>("FocusedTab");

        static DockSelectBehavior()
        {
            FocusedTabProperty.Changed.AddClassHandler<DockControl>((dock, e) =>
            {
                var id = e.NewValue as string;
                if (string.IsNullOrEmpty(id) || dock.Layout == null || dock.Factory == null)
                {
                    return;
                }
                var dockable = dock.Factory.FindDockable(dock.Layout, d => d.Id == id);
                if (dockable != null)
                {
                    dock.Factory.SetActiveDockable(dockable);
                    dock.Factory.SetFocusedDockable(dock.Layout, dockable);
                }
            });
        }

        public static string GetFocusedTab(DockControl dock) => dock.GetValue(FocusedTabProperty);

        public static void SetFocusedTab(DockControl dock, string value) => dock.SetValue(FocusedTabProperty, value);
    }
}
