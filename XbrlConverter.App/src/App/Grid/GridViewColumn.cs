/*
 * Abstract DataGrid column base that only adds a name, a column group name and a cell-merging
 * flag.
 */
using Avalonia.Controls;

namespace XbrlConverter.App.Grid
{
    public abstract class GridViewColumn : DataGridColumn
    {
        public string Name { get; set; }
        public string ColumnGroupName { get; set; }
        public bool IsCellMergingEnabled { get; set; }
        protected GridViewColumn()
        {
        }
    }
}
