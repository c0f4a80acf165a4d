namespace XbrlConverter.App.Grid
{
    /// <summary>
    /// Holds the single value a cell represents.
    /// </summary>
    public class GridViewCell
    {
        //
        // Summary:
        //     Gets or sets the value represented by the cell.
        public object Value { get; set; }
    }
}
