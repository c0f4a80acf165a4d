using System.Linq;
using Avalonia;
using Avalonia.Controls;
using XbrlConverter.Model;

namespace XbrlConverter.App.Behaviors
{
    /// <summary>
    /// SelectedFormulaValue on a TreeDataGrid: the cell of the assertion log detail the user selected;
    /// the grid scrolls to the row of the cell the view model marked as the selected formula error.
    /// </summary>
    public class GridFormulaErrorPositioningBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<TableIndexerXbrlCell> SelectedFormulaValueProperty =
            AvaloniaProperty.RegisterAttached<GridFormulaErrorPositioningBehavior, TreeDataGrid, TableIndexerXbrlCell>("SelectedFormulaValue");

        static GridFormulaErrorPositioningBehavior()
        {
            SelectedFormulaValueProperty.Changed.AddClassHandler<TreeDataGrid>((grid, e) =>
            {
                if (e.NewValue != null)
                {
                    GridSearchIdPositioningBehavior.BringRowIntoView(grid,
                        m => (m as TableRow)?.Values?.Any(v => (v as TableCellValue)?.IsSelectedFormulaErrorCell == true) == true);
                }
            });
        }

        public static TableIndexerXbrlCell GetSelectedFormulaValue(TreeDataGrid grid) => grid.GetValue(SelectedFormulaValueProperty);

        public static void SetSelectedFormulaValue(TreeDataGrid grid, TableIndexerXbrlCell value) => grid.SetValue(SelectedFormulaValueProperty, value);
    }
}
