/*
 * Builds the visual tree for one cell of a data table in code: a bordered grid whose text and
 * buttons are bound by path to the cell's data context. BuildTableCell and BuildEmptyTableCell
 * both start from CreateCellBorder, so filled and empty cells share one grid-line brush and a
 * per-cell border thickness. CreateCellButton adds the plus and minus buttons for open axes, each
 * shown by its own boolean property and wired to its own command.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {
        /// <summary>
        /// The plus image serves both add buttons.
        /// </summary>
        private const string PlusImageUri = "avares://XbrlConverter.App/Assets/Images/Plus.png";
        private const string MinusImageUri = "avares://XbrlConverter.App/Assets/Images/Minus.png";

        private static Control BuildTableCell()
        {
            var border = CreateCellBorder();

            var grid = new Grid { MinHeight = 25d };
            // These classes turn on and off as the bound flags change, so styles can mark found
            // cells and the selected one.
            grid.BindClass("cellHasFoundCellId", new Binding("HasFoundCellId"), null);
            grid.BindClass("cellIsSelectedFoundCell", new Binding("IsSelectedFoundCell"), null);
            grid.RowDefinitions.Add(new RowDefinition());
            // The star column takes whatever width the three auto button columns leave. A hidden
            // button is left out of layout, so its auto column shrinks to zero and the text
            // widens.
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(90d, GridUnitType.Star)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            border.Child = grid;

            var text = new TextBlock();
            Grid.SetColumn(text, 0);
            Grid.SetRow(text, 0);
            text.Bind(TextBlock.TextProperty, new Binding("UiValue"));
            text.HorizontalAlignment = HorizontalAlignment.Stretch;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Bind(TextBlock.TextAlignmentProperty, new Binding("TextAlignment"));
            text.TextWrapping = TextWrapping.Wrap;
            grid.Children.Add(text);

            grid.Children.Add(CreateCellButton(1, "NeedAddOpenAspectYButton", "AddYAspectValueCommand",
                PlusImageUri, "Добавить значение открытой оси Y (левый боковик таблицы)"));
            grid.Children.Add(CreateCellButton(2, "NeedAddOpenAspectXButton", "AddXAspectValueCommand",
                PlusImageUri, "Добавить значение открытой оси X (шапка таблицы)"));
            grid.Children.Add(CreateCellButton(3, "NeedDelOpenAspectButton", "DelAspectValueCommand",
                MinusImageUri, "Удалить значение открытой оси"));

            return border;
        }

        private static Control BuildEmptyTableCell()
        {
            // This is the same border with no child, which keeps grid lines aligned with filled
            // cells.
            return CreateCellBorder();
        }

        private static Border CreateCellBorder()
        {
            var border = new Border();
            // A dynamic resource lets the brush follow theme changes after the cell is built.
            border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("TreeDataGridGridLinesBrush"));
            border.Bind(Border.BorderThicknessProperty, new Binding("BorderThickness"));
            return border;
        }

        private static Button CreateCellButton(int column, string visibilityPath, string commandPath, string imageUri, string toolTip)
        {
            var button = new Button();
            button.Classes.Add("dataGridCellButton");
            Grid.SetColumn(button, column);
            Grid.SetRow(button, 0);
            button.Bind(IsVisibleProperty, new Binding(visibilityPath));
            button.Bind(Button.CommandProperty, new Binding(commandPath));

            // Each call opens the asset and decodes a new bitmap, so every button in every cell
            // holds its own image.
            var image = new Image
            {
                Height = 16d,
                Source = new Bitmap(AssetLoader.Open(new Uri(imageUri)))
            };
            // The tooltip is set on the image, which is the button's content.
            ToolTip.SetTip(image, toolTip);
            button.Content = image;

            return button;
        }
    }
}
