/*
 * Builds the MainView cell visuals in code. The pointer-tracking template wraps each item in a
 * content control that shows the item itself and routes PointerMoved to the view's handler. The
 * table cell template supplies the visual for TableCellValue items: wrapped text, optional edit
 * and comment buttons, and style classes and borders driven by bindings on the cell's properties.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using XbrlConverter.App.Views;
using XbrlConverter.Model;

namespace XbrlConverter
{
    public partial class InitializeComponent
    {
        #region MainView

        /// <summary>
        /// Each call builds a fresh control tree and reopens both image assets, creating new Bitmap
        /// instances per cell view.
        /// </summary>
        public static Control BuildTableCellView()
        {
            // Column 0 is the only star column, so it takes all width the Auto columns leave; its
            // 90 weight matters only against other star columns. The Auto columns size to their
            // buttons and collapse when a button is hidden, since invisible controls take no
            // layout space.
            var grid = new Grid()
            {
                RowDefinitions = { new RowDefinition() },
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(90, GridUnitType.Star), },
                    new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto), },
                    new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto), },
                },
                Children =
                {
                    new TextBlock()
                    {
                        // All bindings resolve against the cell's data context, so text, alignment
                        // and tooltip come from the cell.
                        [Grid.ColumnProperty] = 0,
                        [Grid.RowProperty] = 0,
                        [!TextBlock.TextProperty] = new Binding("UiValue"),
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,

                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,

                        [!ToolTip.TipProperty] = new Binding() { Path = "ToolTip", },

                        [!TextBlock.TextAlignmentProperty] = new Binding()
                        {
                            Path = "TextAlignment",
                        },

                        TextWrapping = TextWrapping.Wrap,
                    },
                    new Button()
                    {
                        Classes = { "dataGridCellButton" },
                        [Grid.ColumnProperty] = 1,
                        [Grid.RowProperty] = 0,
                        [!Visual.IsVisibleProperty] = new Binding("IsEnum2EnumerationSetItemType"),
                        [!Button.CommandProperty] = new Binding("EditEnum2SetValueCommand"),
                        Content = new Image()
                        {
                            Height = 16,
                            Source = new Bitmap(
                                AssetLoader.Open(
                                    new Uri("avares://XbrlConverter.App/Assets/Images/Edit.png")
                                )
                            ),
                        },
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                    },
                    new Button()
                    {
                        Classes = { "dataGridCellButton" },
                        [Grid.ColumnProperty] = 2,
                        [Grid.RowProperty] = 0,
                        [!Visual.IsVisibleProperty] = new Binding("HasComments"),
                        Content = new Image()
                        {
                            Height = 16,
                            Source = new Bitmap(
                                AssetLoader.Open(
                                    new Uri(
                                        "avares://XbrlConverter.App/Assets/Images/comment_1.png"
                                    )
                                )
                            ),

                            [!ToolTip.TipProperty] = new Binding() { Path = "CommentText", },
                        },
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                    },
                },
            };
            // BindClass adds the class while the binding yields true and removes it otherwise; the
            // leading ! negates CellValueEditable, marking cells that cannot be edited.
            grid.BindClass("cellIsNotEdiatble", new Binding("!CellValueEditable"), null);
            grid.BindClass("cellHasFoundCellId", new Binding("HasFoundCellId"), null);
            grid.BindClass("cellIsSelectedFoundCell", new Binding("IsSelectedFoundCell"), null);
            grid.BindClass(
                "cellIsSelectedFormulaErrorCell",
                new Binding("IsSelectedFormulaErrorCell"),
                null
            );

            // The error class sits on a separate inner border so the outer border keeps its
            // grid-line brush and thickness.
            var innerBorder = new Border() { Child = grid };
            innerBorder.BindClass("redBorder", new Binding("HasFormulaError"), null);

            // Only right and bottom edges are drawn, so adjacent cells share a single line; the
            // dynamic resource brush follows theme changes.
            return new Border()
            {
                [!Border.BorderBrushProperty] = new DynamicResourceExtension(
                    "TreeDataGridGridLinesBrush"
                ),
                BorderThickness = new Thickness(0, 0, 1, 1),
                Child = innerBorder,
            };
        }

        public static IDataTemplate BuildPointerTrackingTemplate(MainView view)
        {
            return new FuncDataTemplate<object>(
                (item, scope) =>
                {
                    // An empty Binding sets Content to the data context itself, so the matching
                    // data template, such as the TableCellValue one below, renders it.
                    var contentControl = new ContentControl()
                    {
                        [!ContentControl.ContentProperty] = new Binding(),
                    };
                    // The handler hit-tests the view's own grid rather than using the sender.
                    contentControl.PointerMoved += view.TreeDataGridPointerMoved;
                    return contentControl;
                }
            );
        }

        public static IDataTemplate BuildTableCellValueTemplate()
        {
            return new FuncDataTemplate<TableCellValue>(
                (cellValue, scope) => BuildTableCellView()
            );
        }

        #endregion
    }
}
