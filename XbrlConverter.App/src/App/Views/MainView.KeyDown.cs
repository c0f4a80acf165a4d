/*
 * Handles key presses that reach a cell of a TreeDataGrid. While a cell is being edited, Enter and
 * Tab move the cell selection to a neighbouring cell and send F2 there so editing continues.
 * Otherwise Enter starts editing the selected cell, Ctrl+V or Shift+Insert pastes clipboard text,
 * and Ctrl+C or Ctrl+Insert copies the selected rectangle as tab-separated text. Both flat
 * TableRow sources and hierarchical TreeItem sources are supported, with model indexes from
 * CellSelection converted to display row indexes. Flat paste is delegated to MainViewModel, while
 * hierarchical paste writes cells directly and restores any value that fails validation.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;
using XbrlConverter.App.ViewModels;
using HanumanInstitute.MvvmDialogs;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Models.TreeDataGrid;
using CsvHelper.Configuration;
using NP.Utilities;
using System.Globalization;
using CsvHelper;
using System.IO;
using Avalonia.VisualTree;


namespace XbrlConverter.App.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Async void, so exceptions after an await are not returned to the caller, and e.Handled
        /// is set only on the synchronous Enter path. Every path first needs a TreeDataGridCell,
        /// either the event source itself or an ancestor of it; events from outside a cell are
        /// ignored.
        /// </summary>
        private async void OnKeyDown(object? sender, KeyEventArgs e)
        {
            TreeDataGridCell? sourceCell = null;

            if (e.Source is TreeDataGridCell cell)
            {
                sourceCell = cell;
            }
            else if (e.Source is Control control)
            {
                // Keys pressed inside a cell's editor control arrive with that control as source,
                // so the method climbs to the enclosing cell.
                sourceCell = control.ParentOfType<TreeDataGridCell>();
            }

            if (sourceCell is null)
                return;

            var treeDataGrid = sourceCell.ParentOfType<TreeDataGrid>();

            // In edit mode only Enter and Tab are acted on, and e.Handled is never set, so every
            // key still reaches the editor as well.
            if (sourceCell!.IsEditing)
            {
                //Move Focus Down
                if ((e.Key == Key.Enter || e.Key == Key.Tab))
                {
                    // These are display indexes from the realized cell. They are converted to
                    // model indexes only for the selection call below.
                    var rowIndex = sourceCell.RowIndex;
                    var colIndex = sourceCell.ColumnIndex;

                    if (e.Key == Key.Enter)
                    {
                        // Handle Enter event for Edit window
                        if (e.KeyModifiers == KeyModifiers.Shift)
                        {
                            rowIndex--;
                        }
                        else
                        {
                            rowIndex++;
                        }
                    }

                    if (e.Key == Key.Tab)
                    {
                        if (e.KeyModifiers == KeyModifiers.Shift)
                        {
                            colIndex--;
                        }
                        else
                        {
                            colIndex++;
                        }
                    }

                    // When no cell element is returned, for instance when the step goes past the
                    // first or last row or column, nothing moves and the edit stays where it is.
                    if (treeDataGrid.TryGetCell(colIndex, rowIndex) is not TreeDataGridCell targetCell)
                        return;

                    if (treeDataGrid.Source is FlatTreeDataGridSource<TableRow> flatsource)
                    {
                        // The selection model works in model rows, so the display row is converted
                        // first; in a sorted grid the two can differ. This selection is a single
                        // 1×1 cell.
                        flatsource.CellSelection?.SetSelectedRange(new CellIndex(colIndex, flatsource.Rows.RowIndexToModelIndex(rowIndex)), 1, 1);
                    }
                    else if (treeDataGrid.Source is HierarchicalTreeDataGridSource<TreeItem> heirsource)
                    {
                        heirsource.CellSelection?.SetSelectedRange(new CellIndex(colIndex, heirsource.Rows.RowIndexToModelIndex(rowIndex)), 1, 1);
                    }

                    // Send F2 to the target cell
                    targetCell.RaiseEvent(
                        new KeyEventArgs()
                        {
                            Source = e.Source,
                            RoutedEvent = e.RoutedEvent,
                            Key = Key.F2,
                        }
                    );
                }
                // Keys other than Enter and Tab in edit mode also return here, so the copy and
                // paste logic below never runs while editing.
                return;
            }

            // These defaults from the source cell are replaced for both supported source types by
            // the selection's anchor, SelectedIndex; any other source returns before they are
            // used.
            var rowIndex1 = sourceCell.RowIndex;
            var colIndex1 = sourceCell.ColumnIndex;

            ITreeDataGridCellSelectionModel<TableRow>? cellSelection = null;
            ITreeDataGridCellSelectionModel<TreeItem>? heirCellSelection = null;

            IRows? rows = null;

            if (treeDataGrid.Source is FlatTreeDataGridSource<TableRow> flatsource2)
            {
                // CellSelection is assumed non-null for a recognised source. Only one of
                // cellSelection or heirCellSelection is set, which later picks the paste strategy.
                rowIndex1 = flatsource2.Rows.ModelIndexToRowIndex(flatsource2.CellSelection!.SelectedIndex.RowIndex);
                colIndex1 = flatsource2.CellSelection!.SelectedIndex.ColumnIndex;
                cellSelection = flatsource2.CellSelection;
                rows = flatsource2.Rows;
            }
            else if (treeDataGrid.Source is HierarchicalTreeDataGridSource<TreeItem> heirsource2)
            {
                rowIndex1 = heirsource2.Rows.ModelIndexToRowIndex(heirsource2.CellSelection!.SelectedIndex.RowIndex);
                colIndex1 = heirsource2.CellSelection!.SelectedIndex.ColumnIndex;
                heirCellSelection = heirsource2.CellSelection;
                rows = heirsource2.Rows;
            }
            else
            {
                return;
            }

            //Move Focus Down
            if (e.Key == Key.Enter)
            {
                // Outside edit mode, Enter starts editing the selected cell rather than moving
                // down. Focus comes first so the F2 key event is raised on the focused cell.
                if (treeDataGrid.TryGetCell(colIndex1, rowIndex1) is not TreeDataGridCell targetCell)
                    return;

                targetCell.Focus();

                // Send F2 to the target cell to start editing it
                targetCell.RaiseEvent(
                    new KeyEventArgs()
                    {
                        Source = e.Source,
                        RoutedEvent = e.RoutedEvent,
                        Key = Key.F2,
                    }
                );

                // Marking the event handled stops the grid's own Enter handling from also acting
                // on it.
                e.Handled = true;
                return;
            }

            if ((e.Key == Key.V && e.KeyModifiers == KeyModifiers.Control)
                || (e.Key == Key.Insert && e.KeyModifiers == KeyModifiers.Shift))
            {
                // Paste is refused when there is no package or the package is in view mode. If
                // DataContext is not a MainViewModel, neither check applies.
                var viewModel = this.DataContext as MainViewModel;
                if (viewModel is not null)
                {
                    if (viewModel.Package is null)
                        return;

                    if (viewModel.Package.IsInViewMode)
                        return;
                }

                // Flat grid: the top-left cell of the selection decides where pasting starts, and
                // the view model spreads the text from there.
                if (cellSelection is not null)
                {
                    if (TopLevel.GetTopLevel(this)?.Clipboard is not { } provider)
                        return;

                    string? text = await provider.GetTextAsync();
                    // An empty clipboard or a clipboard with no text gives nothing to paste.
                    if ((text is null) || (string.IsNullOrEmpty(text)))
                    {
                        return;
                    }

                    int? minRow = null;
                    int? maxRow = null;
                    int? minCol = null;
                    int? maxCol = null;

                    // On this branch cellSelection is known to be non-null, so the hierarchical
                    // selection is never consulted.
                    var cellIndexes = (cellSelection is not null) ? cellSelection.SelectedIndexes : heirCellSelection?.SelectedIndexes;
                    if (cellIndexes is not null)
                    {
                        foreach (var cellIndex in cellIndexes)
                        {
                            // Model rows are converted to display rows so the top-left is the cell
                            // shown top-left. Example: selected model rows 5 and 2 with columns 3
                            // and 1 give minRow 2 and minCol 1 in an unsorted grid.
                            var rowIndex = rows!.ModelIndexToRowIndex(cellIndex.RowIndex);

                            if (!minRow.HasValue || rowIndex < minRow)
                                minRow = rowIndex;

                            if (!maxRow.HasValue || rowIndex > maxRow)
                                maxRow = rowIndex;

                            if (!minCol.HasValue || cellIndex.ColumnIndex < minCol)
                                minCol = cellIndex.ColumnIndex;

                            if (!maxCol.HasValue || cellIndex.ColumnIndex > maxCol)
                                maxCol = cellIndex.ColumnIndex;
                        }
                    }

                    // An empty selection leaves the bounds null, so nothing is pasted.
                    if (!(minRow is not null && maxRow is not null && minCol is not null && maxCol is not null))
                        return;

                    var targetCellRow = minRow!.Value;
                    var targetCellCol = minCol!.Value;

                    if (treeDataGrid.TryGetCell(targetCellCol, targetCellRow) is not TreeDataGridCell targetCell)
                        return;

                    if (targetCell.DataContext is not TemplateCell cellview)
                        return;

                    // Paste goes ahead only when the top-left cell holds an editable
                    // TableCellValue; otherwise the whole paste is dropped.
                    if (cellview.Value is not TableCellValue targetCellvalue)
                        return;

                    if (targetCellvalue.Editable)
                    {
                        if (cellSelection is not null)
                        {
                            await (DataContext as MainViewModel)?.PastClipboardValuesToTable(text, targetCellvalue);
                        }
                    }
                }
                else if (heirCellSelection is not null)
                {
                    if (TopLevel.GetTopLevel(this)?.Clipboard is not { } provider)
                        return;

                    string? text = await provider.GetTextAsync();

                    if ((text is null) || (string.IsNullOrEmpty(text)))
                    {
                        return;
                    }

                    // A tab or a line break means a block of cells. Text with neither is written
                    // whole into one cell.
                    if (text.Contains("\n") || text.Contains("\t"))
                    {
                        // The settings match what copy produces. Fields are split on tabs only,
                        // nothing is trimmed, and the first line is data, not a header. Blank
                        // lines are not skipped, and quoted fields with doubled quotes are read
                        // back as one field.
                        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
                        {
                            Delimiter = "\t",
                            TrimOptions = CsvHelper.Configuration.TrimOptions.None,
                            HasHeaderRecord = false,
                            IgnoreBlankLines = false,
                        };

                        using (var reader = new StringReader(text))
                        using (var csv = new CsvReader(reader, config))
                        {
                            //Dynamic per record
                            IEnumerable<dynamic> records = csv.GetRecords<dynamic>();

                            // Example: anchor at row 4, column 2 with text "a\tb\nc\td" writes a
                            // to (2,4), b to (3,4), c to (2,5) and d to (3,5).
                            int targetCellRow = rowIndex1;
                            foreach (var record in records)
                            {
                                int targetCellCol = colIndex1;

                                foreach (var field in record)
                                {
                                    // Cells that are not realized, not a TableCellValue or not
                                    // editable are skipped, but the column counter still advances
                                    // so later fields keep their positions.
                                    if (treeDataGrid.TryGetCell(targetCellCol, targetCellRow) is TreeDataGridCell targetCell
                                        && targetCell.DataContext is TemplateCell cellview
                                        && cellview.Value is TableCellValue targetCellvalue
                                        && targetCellvalue.Editable)
                                    {
                                        var oldvalue = targetCellvalue.UiValue;
                                        targetCellvalue.UiValue = field.Value;
                                        // The new value is validated at once. On error the old
                                        // value is put back and validated again so the error state
                                        // clears.
                                        targetCellvalue.ValidateProperty("UiValue");

                                        if (targetCellvalue.HasErrors)
                                        {
                                            targetCellvalue.UiValue = oldvalue;
                                            targetCellvalue.ValidateProperty("UiValue");
                                        }
                                    }

                                    targetCellCol++;
                                }

                                targetCellRow++;
                            }
                        }
                    }
                    else
                    {
                        // Single-value paste goes only into the anchor cell and is subject to the
                        // same editable check and validation rollback.
                        if (treeDataGrid.TryGetCell(colIndex1, rowIndex1) is not TreeDataGridCell targetCell)
                            return;

                        if (targetCell.DataContext is not TemplateCell cellview)
                            return;

                        var targetCellvalue = cellview.Value as TableCellValue;

                        if (targetCellvalue is null)
                            return;

                        if (targetCellvalue.Editable)
                        {
                            var oldvalue = targetCellvalue.UiValue;
                            // The clipboard is read a second time here, instead of reusing text.
                            targetCellvalue.UiValue = await provider.GetTextAsync();
                            targetCellvalue.ValidateProperty("UiValue");

                            if (targetCellvalue.HasErrors)
                            {
                                targetCellvalue.UiValue = oldvalue;
                                targetCellvalue.ValidateProperty("UiValue");
                            }
                        }
                    }
                }
            }

            if ((e.Key == Key.C && e.KeyModifiers == KeyModifiers.Control)
                || (e.Key == Key.Insert && e.KeyModifiers == KeyModifiers.Control))
            {
                // Copy works for either source type, taking the bounding rectangle of all selected
                // cells.
                if (TopLevel.GetTopLevel(this)?.Clipboard is not { } provider)
                    return;

                int? minRow = null;
                int? maxRow = null;
                int? minCol = null;
                int? maxCol = null;

                var cellIndexes = (cellSelection is not null) ? cellSelection.SelectedIndexes : heirCellSelection?.SelectedIndexes;

                if (cellIndexes is not null)
                {
                    foreach (var cellIndex in cellIndexes)
                    {
                        var rowIndex = rows!.ModelIndexToRowIndex(cellIndex.RowIndex);

                        if (!minRow.HasValue || rowIndex < minRow)
                            minRow = rowIndex;

                        if (!maxRow.HasValue || rowIndex > maxRow)
                            maxRow = rowIndex;

                        if (!minCol.HasValue || cellIndex.ColumnIndex < minCol)
                            minCol = cellIndex.ColumnIndex;

                        if (!maxCol.HasValue || cellIndex.ColumnIndex > maxCol)
                            maxCol = cellIndex.ColumnIndex;
                    }
                }

                if (!(minRow is not null && maxRow is not null && minCol is not null && maxCol is not null))
                    return;

                StringBuilder builder = new StringBuilder();
                // Display rows from minRow to maxRow are walked inclusively, so cells inside the
                // rectangle that were not selected are copied too. Rows are fetched by display
                // index, keeping the on-screen order.
                for (int row = minRow.Value; row <= maxRow.Value; row++)
                {
                    var r = rows![row];


                    StringBuilder linebuilder = new StringBuilder();
                    ITableCell?[]? tableCell = null;
                    int colOffset = 0;

                    // For a TableRow, grid column c reads Values[c]. For a TreeItem the offset is
                    // -1, so grid column 0 has no value and copies as empty, and column c reads
                    // Values[c-1].
                    TableRow? tableRow = r.Model as TableRow;
                    if (tableRow is not null)
                    {
                        tableCell = tableRow.Values;
                    }
                    else
                    {
                        TreeItem? treeRow = r.Model as TreeItem;
                        if (treeRow is not null)
                        {
                            tableCell = treeRow.Values;
                            colOffset = -1;
                        }
                    }

                    if (tableCell is not null)
                    {
                        for (int col = minCol.Value; col <= maxCol.Value; col++)
                        {
                            // A null cell or a negative index yields an empty field, but the tab
                            // separator is still written so the columns stay aligned.
                            var rowCell = (col + colOffset >= 0) ? tableCell[col + colOffset] : null;

                            if (col != minCol.Value)
                                linebuilder.Append("\t");

                            if (rowCell is not null)
                            {
                                string value = rowCell.UiValue ?? "";

                                // A value containing a line break or tab, or a quote when more
                                // than one cell is copied, is wrapped in quotes, with inner quotes
                                // doubled. The tab-delimited CSV parse on paste then reads it back
                                // as one field instead of splitting the row; a single value is
                                // pasted as it is.
                                if (value.Contains('\n') || value.Contains('\t') || (value.Contains('"') && (minRow != maxRow || minCol != maxCol)))
                                {
                                    linebuilder.Append("\"");
                                    linebuilder.Append(value.Replace("\"", "\"\""));
                                    linebuilder.Append("\"");
                                }
                                else
                                {
                                    linebuilder.Append(value);
                                }
                            }
                        }

                        // Rows are joined by "\n" with no trailing line break. A row whose model
                        // is neither type is left out entirely, including its separator.
                        if (row != minRow.Value)
                            builder.Append("\n");

                        builder.Append(linebuilder.ToString());
                    }
                }

                // The text goes to the clipboard through a DataObject in the Text format,
                // replacing what the clipboard held.
                DataObject dataObject = new DataObject();
                dataObject.Set(DataFormats.Text, builder.ToString() ?? string.Empty);
                await provider.SetDataObjectAsync(dataObject);
            }
        }
    }
}
