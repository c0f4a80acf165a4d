using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;

namespace XbrlConverter.App.Behaviors
{
    /// <summary>
    /// Columns on a DataGrid: the columns the view model builds for its table (the period comparison log);
    /// null leaves the grid without columns.
    /// </summary>
    public class ColumnsBindingBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<ObservableCollection<DataGridColumn>> ColumnsProperty =
            AvaloniaProperty.RegisterAttached<ColumnsBindingBehavior, DataGrid, ObservableCollection<DataGridColumn>>("Columns");

        static ColumnsBindingBehavior()
        {
            ColumnsProperty.Changed.AddClassHandler<DataGrid>((grid, e) =>
            {
                grid.Columns.Clear();
                if (e.NewValue is ObservableCollection<DataGridColumn> columns)
                {
                    foreach (var column in columns)
                    {
                        grid.Columns.Add(column);
                    }
                }
            });
        }

        public static ObservableCollection<DataGridColumn> GetColumns(DataGrid grid) => grid.GetValue(ColumnsProperty);

        public static void SetColumns(DataGrid grid, ObservableCollection<DataGridColumn> value) => grid.SetValue(ColumnsProperty, value);
    }
}
