using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;

namespace XbrlConverter.App.Behaviors
{
    /// <summary>
    /// SearchId on a TreeDataGrid: the search result the view model sets (the id of the found table cell,
    /// or the TreeSearchResult of the tree); the grid scrolls to its row (the tree first expands the path).
    /// </summary>
    public class GridSearchIdPositioningBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<object> SearchIdProperty =
            AvaloniaProperty.RegisterAttached<GridSearchIdPositioningBehavior, TreeDataGrid, object>("SearchId");

        static GridSearchIdPositioningBehavior()
        {
            SearchIdProperty.Changed.AddClassHandler<TreeDataGrid>((grid, e) =>
            {
                if (e.NewValue is string id)
                {
                    BringRowIntoView(grid, m => (m as TableRow)?.Values?.Any(v => v?.FoundCellId == id) == true);
                }
                else if (e.NewValue is TreeSearchResult result && result.Item != null)
                {
                    foreach (var item in result.Path.Take(result.Path.Count - 1))
                    {
                        // The grid's row is expanded, and it sets the item's IsExpanded: the grid hears only
                        // every other PropertyChanged of an item (TreeDataGrid 11.0 under Avalonia 11.3), and
                        // none for a row it has not realized.
                        if (grid.Rows?.FirstOrDefault(r => r.Model == item) is IExpander row)
                        {
                            row.IsExpanded = true;
                        }
                    }
                    // The rows just opened are laid out first, or the grid scrolls short of the row.
                    grid.UpdateLayout();
                    BringRowIntoView(grid, m => m == result.Item);
                }
            });
        }

        /// <summary>
        /// Scrolls the grid to the first row whose model matches.
        /// </summary>
        public static void BringRowIntoView(TreeDataGrid grid, System.Func<object, bool> match)
        {
            var rows = grid.Rows;
            if (rows == null)
            {
                return;
            }
            for (int i = 0; i < rows.Count; i++)
            {
                if (match(rows[i].Model))
                {
                    grid.RowsPresenter?.BringIntoView(i);
                    return;
                }
            }
        }

        public static object GetSearchId(TreeDataGrid grid) => grid.GetValue(SearchIdProperty);

        public static void SetSearchId(TreeDataGrid grid, object value) => grid.SetValue(SearchIdProperty, value);
    }
}
