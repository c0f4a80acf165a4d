using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace XbrlConverter.App.Views {
  /// <summary>Logic for the main user interface.</summary>
  public partial class MainView : UserControl {
    /// <summary>Creates the item template that shows the user-interface value of an item.</summary>
    private static IDataTemplate CreateUiValueTemplate() {
      // Each call builds a fresh TextBlock per item, so no control is shared between rows.
      return new FuncDataTemplate<object>((item, scope) => {
        var textBlock = new TextBlock {
          VerticalAlignment = VerticalAlignment.Center
        };
        // Binds by path against the item's DataContext, so the item type is only checked at
        // runtime; an item with no UiValue property leaves the text empty rather than throwing.
        textBlock.Bind(TextBlock.TextProperty, new Binding("UiValue"));
        return textBlock;
      });
    }

    /// <summary>Creates the item template that shows the value of an item as wrapped text.</summary>
    private static IDataTemplate CreateValueTemplate() {
      return new FuncDataTemplate<object>((item, scope) => {
        var textBlock = new TextBlock {
          Padding = new Thickness(6, 0, 6, 0),
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          FontFamily = new FontFamily("Segoe UI Light"),
          FontSize = 14,
          TextAlignment = TextAlignment.Left,
          TextWrapping = TextWrapping.Wrap
        };
        // Wrapping only takes effect when the list gives the block a bounded width; with unbounded
        // width the text stays on one line.
        textBlock.Bind(TextBlock.TextProperty, new Binding("Value"));
        return textBlock;
      });
    }
  }
}
