using System.Collections.ObjectModel;

namespace XbrlConverter.App.Grid
{
    /// <summary>
    /// A node in a column-group tree. Each group can hold nested child groups.
    /// </summary>
    public class GridViewColumnGroup
    {
        //
        // Summary:
        //     Gets the collection of child column groups.
        //
        // Returns:
        //     Returns a collection of the child column groups.
        public ObservableCollection<GridViewColumnGroup> ChildGroups { get; } = new ObservableCollection<GridViewColumnGroup>();

        //
        // Summary:
        //     Gets or sets the name of the column group
        //
        // Returns:
        //     Returns the name of the column group
        public string Name { get; set; }

        //
        // Summary:
        //     Gets or sets the header object of the column group
        //
        // Returns:
        //     Returns the header object of the column group
        public object Header { get; set; }
    }
}
