/*
 * Builds the cells of a DataGrid column whose rows are TableRow objects, each cell showing the
 * row's value at ValueIndex. For display it makes a small grid with a separator line, wrapped text
 * and four icon buttons, all bound to properties of that cell value. For editing it makes a
 * TextBox, or a ComboBox for the combo item kinds, with the cell value as DataContext. A value
 * that is the same as the previous row's at this index gets no display element, so a repeated
 * value is shown only once.
 */
using Microsoft.VisualBasic;
using System;
using System.Windows.Input;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Media.Imaging;
using Avalonia.Layout;
using Avalonia.Platform;
using XbrlConverter.Model;

namespace XbrlConverter.App.Grid
{
    public class CustomGridViewDataColumn : GridViewDataColumn
    {
        /// <summary>
        /// Path of the shown and edited text on the cell value; it hides the base class property of
        /// the same name, and code in this class reads this one.
        /// </summary>
        public string ObjectMemberBinding { get; set; } = "UiValue";
        /// <summary>
        /// Path on the cell value that feeds the tooltip of the display text and of the editors.
        /// </summary>
        public string TooltipMemberBinding { get; set; } = "ToolTip";
        public string ShowTooltipMemberBinding { get; set; } = "ShowToolTip";

        /// <summary>
        /// Makes a 16 by 16 icon button whose bindings resolve against dataContext: the command
        /// binding is set only when a command path is given, IsVisible is always bound to
        /// isVisibleProperty, and a fixed toolTipText wins over a bound toolTipProperty. The image
        /// is loaded from the avares URI on every call, so each button gets its own Bitmap.
        /// </summary>
        protected virtual Button CreateButton(string command, string imageAvares, string isVisibleProperty, object dataContext, string toolTipText, string toolTipProperty)
        {
            var image = new Avalonia.Controls.Image
            {
                Source = new Bitmap(AssetLoader.Open(new Uri(imageAvares))),
                Stretch = Avalonia.Media.Stretch.None,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 16,
                Height = 16
            };

            var button = new Button
            {
                Content = image,
                DataContext = dataContext
            };

            if (!string.IsNullOrEmpty(command))
            {
                button.Bind(Button.CommandProperty, new Binding(command));
            }

            button.Bind(Button.IsVisibleProperty, new Binding(isVisibleProperty));

            if (!string.IsNullOrEmpty(toolTipText))
            {
                ToolTip.SetTip(button, toolTipText);
            }
            else if (!string.IsNullOrEmpty(toolTipProperty))
            {
                var toolTip = new ToolTip();
                var binding = new Binding(toolTipProperty);
                toolTip.Bind(ToolTip.TipProperty, binding);
                ToolTip.SetTip(button, toolTip);
            }

            return button;
        }

        /// <summary>
        /// Returns null, leaving the cell empty, when dataItem is not a TableRow, the value at
        /// ValueIndex is null, or the value equals the previous row's value at the same index.
        /// </summary>
        protected override Control GenerateElement(DataGridCell cell, object dataItem)
        {
            var row = dataItem as TableRow;
            var cellData = row?.Values[ValueIndex];
            var cellDataOld = row?.PreviousRowValues?[ValueIndex];

            if (cellData != null)
            {
                // Example: if rows 3 and 4 share one value object at this index, row 3 gets the
                // full element and row 4 gets nothing, so the two cells read as one merged block.
                if (cellDataOld == null || cellDataOld != cellData)
                {
                    // The grid's DataContext is the cell value, so every binding below resolves
                    // against it. Row 0 is an auto-height strip for the separator; row 1 holds the
                    // text in the star column and the four buttons in auto columns 1 to 4.
                    var grid = new Avalonia.Controls.Grid { DataContext = cellData };
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    var textBlock = new TextBlock();
                    textBlock.TextWrapping = TextWrapping.Wrap;
                    textBlock.TextAlignment = cellData.TextAlignment;
                    textBlock.VerticalAlignment = VerticalAlignment.Center;
                    // Falls back to UiValue when the path has been set to null.
                    var binding = new Binding(ObjectMemberBinding ?? "UiValue");

                    if (cellData.ShowToolTip)
                    {
                        var toolTip = new ToolTip();
                        var toolTipBinding = new Binding(TooltipMemberBinding ?? "ToolTip");
                        toolTip.Bind(ToolTip.TipProperty, toolTipBinding);
                        ToolTip.SetTip(textBlock, toolTip);
                    }

                    // The thin top line is hidden on the first row, where RowIndex is 0, and spans
                    // all five columns to separate this value from the one above.
                    var topLine = new Rectangle() { Height = 1, Fill = Brushes.LightGray, IsVisible = row.RowIndex != 0, HorizontalAlignment = HorizontalAlignment.Stretch };
                    grid.Children.Add(topLine);
                    topLine.SetValue(Avalonia.Controls.Grid.ColumnSpanProperty, 5);
                    topLine.SetValue(Avalonia.Controls.Grid.ColumnProperty, 0);
                    topLine.SetValue(Avalonia.Controls.Grid.RowProperty, 0);

                    textBlock.Bind(TextBlock.TextProperty, binding);
                    grid.Children.Add(textBlock);
                    textBlock.SetValue(Avalonia.Controls.Grid.ColumnProperty, 0);
                    textBlock.SetValue(Avalonia.Controls.Grid.RowProperty, 1);

                    var buttonAdd = CreateButton("AddAspectValueCommand", "avares://XbrlConverter.App/Assets/Images/Plus.png", "NeedAddOpenAspectButton", cellData, "Добавить значение открытой оси", null);
                    grid.Children.Add(buttonAdd);
                    buttonAdd.SetValue(Avalonia.Controls.Grid.ColumnProperty, 1);
                    buttonAdd.SetValue(Avalonia.Controls.Grid.RowProperty, 1);

                    var buttonDel = CreateButton("DelAspectValueCommand", "avares://XbrlConverter.App/Assets/Images/Minus.png", "NeedDelOpenAspectButton", cellData, "Удалить значение открытой оси", null);
                    grid.Children.Add(buttonDel);
                    buttonDel.SetValue(Avalonia.Controls.Grid.ColumnProperty, 2);
                    buttonDel.SetValue(Avalonia.Controls.Grid.RowProperty, 1);

                    var buttonEditEnumList = CreateButton("EditEnum2SetValueCommand", "avares://XbrlConverter.App/Assets/Images/Edit.png", "IsEnum2EnumerationSetItemType", cellData, "Редактировать список Enum2", null);
                    grid.Children.Add(buttonEditEnumList);
                    buttonEditEnumList.SetValue(Avalonia.Controls.Grid.ColumnProperty, 3);
                    buttonEditEnumList.SetValue(Avalonia.Controls.Grid.RowProperty, 1);

                    // The comment button has no command; its tooltip is bound to CommentText and
                    // it is shown only while HasComments is true.
                    var buttonShowComment = CreateButton(null, "avares://XbrlConverter.App/Assets/Images/comment_1.png", "HasComments", cellData, null, "CommentText");
                    grid.Children.Add(buttonShowComment);
                    buttonShowComment.SetValue(Avalonia.Controls.Grid.ColumnProperty, 4);
                    buttonShowComment.SetValue(Avalonia.Controls.Grid.RowProperty, 1);

                    return grid;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the editor from the row found through cell.DataContext rather than dataItem, and
        /// always sets binding to null. Returns null when that row or its value is missing or the
        /// value is not a TableCellValue.
        /// </summary>
        protected override Control GenerateEditingElement(DataGridCell cell, object dataItem, out Avalonia.Controls.Utils.ICellEditBinding binding)
        {
            binding = null;
            var cellData = (cell.DataContext as TableRow)?.Values[ValueIndex];
            if (cellData != null)
            {
                if (cellData is TableCellValue value)
                {
                    var tooltipBinding = new Binding(TooltipMemberBinding ?? "ToolTip");

                    // Every item kind except the two combo kinds is edited as text through the
                    // ObjectMemberBinding path, with no null fallback here.
                    if (value.ItemType != TableCellItemTypeEnum.ComboBox && value.ItemType != TableCellItemTypeEnum.ComboBoxMultySelect)
                    {
                        var tb = new TextBox
                        {
                            DataContext = value,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            TextAlignment = value.TextAlignment
                        };
                        var textBinding = new Binding(ObjectMemberBinding);
                        tb.Bind(TextBox.TextProperty, textBinding);

                        if (value.ShowToolTip)
                        {
                            var toolTip = new ToolTip();
                            toolTip.Bind(ToolTip.TipProperty, tooltipBinding);
                            ToolTip.SetTip(tb, toolTip);
                        }

                        // Value is read when Escape is pressed, from whatever cell value is the
                        // box's DataContext at that moment, not from the value captured when the
                        // box was built.
                        tb.KeyDown += (object a, KeyEventArgs e) =>
                       {
                           if (e.Key == Key.Escape)
                           {
                               //предотвращение ошибки, когда text box редактирует значения ранее выбранного элемента грида
                               var cellDataCurrent = tb.DataContext as ITableCell;
                               if (cellDataCurrent != null)
                               {
                                   tb.Text = cellDataCurrent.Value;
                               }
                           }
                       };

                        return tb;
                    }

                    // A single-select combo lists EnumItems, shows each item's Label and binds the
                    // selection to EnumItem; for ComboBoxMultySelect the ComboBox gets no items,
                    // selection or tooltip bindings here.
                    if (value.ItemType == TableCellItemTypeEnum.ComboBox || value.ItemType == TableCellItemTypeEnum.ComboBoxMultySelect)
                    {
                        var enumItemBinding = new Binding("EnumItem");
                        var enumItemsBinding = new Binding("EnumItems");
                        var cb = new ComboBox()
                        {
                            DataContext = value,
                            DisplayMemberBinding = new Binding("Label")
                        };

                        if (value.ItemType != TableCellItemTypeEnum.ComboBoxMultySelect)
                        {
                            cb.Bind(ItemsControl.ItemsSourceProperty, enumItemsBinding);
                            cb.Bind(SelectingItemsControl.SelectedItemProperty, enumItemBinding);

                            if (value.ShowToolTip)
                            {
                                var toolTip = new ToolTip();
                                toolTip.Bind(ToolTip.TipProperty, tooltipBinding);
                                ToolTip.SetTip(cb, toolTip);
                            }
                        }

                        return cb;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for every editor; nothing is read from editingElement or editingEventArgs.
        /// </summary>
        protected override object PrepareCellForEdit(Control editingElement, RoutedEventArgs editingEventArgs)
        {
            return null;
        }
    }
}
