/*
 * Row data: its index, its cell values, and optional cell arrays for a previous row and a lead
 * row.
 */
using CommunityToolkit.Mvvm.Messaging;
using XbrlTaxonomyNet;
using XbrlConverter.Services;

namespace XbrlConverter.Model;
public class TableRow
{
    public int RowIndex { get; set; }

    public ITableCell[]? PreviousRowValues { get; set; }

    public ITableCell[]? LeadRowValues { get; set; }

    public ITableCell[] Values { get; set; }
}
