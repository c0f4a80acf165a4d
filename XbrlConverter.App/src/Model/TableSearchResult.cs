/*
 * Search hit with a name, id and header cell; SetCurrent sets the cell's selected flag, so Header
 * must not be null.
 */
using Avalonia.Controls.Models.TreeDataGrid;

namespace XbrlConverter.Model;

public class TableSearchResult
{
    public string? Name { get; set; }

    public string? Id { get; set; }

    public ITableCell? Header { get; set; }

    public void SetCurrent(bool isCurrent)
    {
        Header!.IsSelectedFoundCell = isCurrent;
    }
}
