using Avalonia.Controls;
using Avalonia.Controls.Selection;

namespace XbrlConverter.App.Grid
{
    /// <summary>
    /// Cell selection of the table and tree grids (the view models set it on their sources and read the
    /// selected cells from it).
    /// </summary>
    public class ConverterTreeDataGridCellSelectionModel<TModel> : TreeDataGridCellSelectionModel<TModel>
        where TModel : class
    {
        public ConverterTreeDataGridCellSelectionModel(ITreeDataGridSource<TModel> source) : base(source)
        {
        }
    }
}
