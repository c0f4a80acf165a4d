/*
 * Column for a TreeDataGrid whose rows are TableRow objects that swaps each row-wide cell for one
 * holding the row's value at СolumnIndex. It sets bottom borders by comparing that value with the
 * lead row's, turns a value repeated from the previous row into an empty header cell so repeats
 * read as merged, and drops the editing template when the value may not be edited.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;

namespace XbrlConverter.App.Grid
{
    public class TemplateColumnTable<TModel> : TemplateColumn<TModel>
    {
        public TemplateColumnTable(object header, IDataTemplate cellTemplate, IDataTemplate? cellEditingTemplate = null, GridLength? width = null, TemplateColumnOptions<TModel>? options = null) : base(header, cellTemplate, cellEditingTemplate, width, options)
        {
        }

        public TemplateColumnTable(object header, object cellTemplateResourceKey, object? cellEditingTemplateResourceKey = null, GridLength? width = null, TemplateColumnOptions<TModel>? options = null) : base(header, cellTemplateResourceKey, cellEditingTemplateResourceKey, width, options)
        {
        }

        public int СolumnIndex { get; set; }

        /// <summary>
        /// Cells whose value is not a TableRow, or that the base does not create as a TemplateCell,
        /// are returned as the base made them.
        /// </summary>
        public override ICell CreateCell(IRow<TModel> row)
        {
            var cell = base.CreateCell(row);

            if (cell.Value != null)
            {
                if (cell.Value is XbrlConverter.Model.TableRow x)
                {
                    if (cell is TemplateCell templateCell)
                    {
                        var borderThickness = new Avalonia.Thickness(0, 0, 1, 1);
                        var tableCell = x.Values[СolumnIndex];
                        var tableCellHeader = tableCell as XbrlConverter.Model.TableCellHeader;

                        if (tableCellHeader != null)
                        {
                            tableCellHeader.BorderThickness = new Avalonia.Thickness(0, 0, 1, 1);
                        }

                        // A value equal to the lead row's, or any value when there is no lead row,
                        // keeps its bottom line (0,0,1,1); one that differs from the lead row's
                        // loses it (0,0,1,0), and a header cell gets the same thickness.
                        if (x.LeadRowValues != null)
                        {
                            var tableCellLead = x.LeadRowValues[СolumnIndex];
                            if (tableCell == tableCellLead)
                            {
                                borderThickness = new Avalonia.Thickness(0, 0, 1, 1);
                            }
                            else
                            {
                                if (tableCellHeader != null)
                                {
                                    tableCellHeader.BorderThickness = new Avalonia.Thickness(0, 0, 1, 0);
                                }
                                borderThickness = new Avalonia.Thickness(0, 0, 1, 0);
                            }
                        }
                        else
                        {
                            borderThickness = new Avalonia.Thickness(0, 0, 1, 1);
                        }

                        if (x.PreviousRowValues != null)
                        {
                            var tableCellOld = x.PreviousRowValues[СolumnIndex];

                            // Example: with thickness (0,0,1,0) computed and the same value as the
                            // previous row, the cell becomes an empty header with no bottom line,
                            // continuing the block above.
                            if (tableCell == tableCellOld)
                            {
                                tableCell = new XbrlConverter.Model.TableCellEmptyHeader(borderThickness, "");
                            }
                        }

                        var temp = tableCell.UiValue;

                        // A value that is not editable, is in view mode or is multi-select gets no
                        // editing template in the new cell, so it offers no editor.
                        bool noEdit = !tableCell.Editable || tableCell.IsInViewMode || tableCell.ItemType == XbrlConverter.Model.TableCellItemTypeEnum.ComboBoxMultySelect;
                        return new TemplateCell(tableCell, templateCell.GetCellTemplate, noEdit ? null : templateCell.GetCellEditingTemplate, Options);
                    }
                }
            }

            return cell;
        }
    }
}
