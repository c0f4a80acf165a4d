/*
 * Column for a TreeDataGrid whose rows are TreeItem objects, where column 0 is the tree column and
 * each other column shows the item's value one place to the left in Values. An editing template is
 * kept only for values that are editable, not in view mode and not multi-select.
 */
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;

namespace XbrlConverter.App.Grid
{
    public class TemplateColumnTree<TModel> : TemplateColumn<TModel>
    {
        public TemplateColumnTree(object header, IDataTemplate cellTemplate, IDataTemplate? cellEditingTemplate = null, GridLength? width = null, TemplateColumnOptions<TModel>? options = null) : base(header, cellTemplate, cellEditingTemplate, width, options)
        {
        }

        public TemplateColumnTree(object header, object cellTemplateResourceKey, object? cellEditingTemplateResourceKey = null, GridLength? width = null, TemplateColumnOptions<TModel>? options = null) : base(header, cellTemplateResourceKey, cellEditingTemplateResourceKey, width, options)
        {
        }

        public int СolumnIndex { get; set; }

        public override ICell CreateCell(IRow<TModel> row)
        {
            var cell = base.CreateCell(row);

            // Column 0 keeps the base cell; for example, СolumnIndex 3 reads Values[2]. A null
            // value there also leaves the base cell as it was made.
            if (СolumnIndex != 0 && cell.Value != null)
            {
                if (cell.Value is XbrlConverter.Model.Tree.TreeItem x)
                {
                    if (cell is TemplateCell templateCell)
                    {
                        var tableCell = x.Values[СolumnIndex - 1];
                        if (tableCell != null)
                        {
                            var temp = tableCell.UiValue;
                            bool noEdit = !tableCell.Editable || tableCell.IsInViewMode || tableCell.ItemType == XbrlConverter.Model.TableCellItemTypeEnum.ComboBoxMultySelect;
                            return new TemplateCell(tableCell, templateCell.GetCellTemplate, noEdit ? null : templateCell.GetCellEditingTemplate, Options);
                        }
                    }
                }
            }

            return cell;
        }
    }
}
