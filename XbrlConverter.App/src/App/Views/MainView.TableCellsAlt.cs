/*
 * Builds a table cell in code: a bordered grid with a wrapping value text and up to three image
 * buttons. BuildTableCell lays out the grid and calls CreateCellButton once per button column, and
 * both methods share only the two image URI constants. Every binding is by property name, so it
 * resolves against whatever object the cell's DataContext holds.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.VisualTree;

namespace XbrlConverter.App.Views
{
    public partial class MainView : UserControl
    {
        private const string PlusImageUri = "avares://XbrlConverter.App/Assets/Images/Plus.png";
        private const string MinusImageUri = "avares://XbrlConverter.App/Assets/Images/Minus.png";

        private static Control BuildTableCell()
        {
            var border = new Border();
            // A dynamic resource is used so the grid line brush follows changes to that resource.
            border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("TreeDataGridGridLinesBrush"));
            border.Bind(Border.BorderThicknessProperty, new Binding("BorderThickness"));

            var grid = new Grid();
            // BindClass adds or removes each style class as the bound boolean changes, so styles
            // can highlight found and selected cells.
            grid.BindClass("cellHasFoundCellId", new Binding("HasFoundCellId"), null);
            grid.BindClass("cellIsSelectedFoundCell", new Binding("IsSelectedFoundCell"), null);
            grid.RowDefinitions.Add(new RowDefinition());
            // The star column takes all remaining width, while the three Auto columns size to
            // their buttons and take no width while a button is hidden.
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(90, GridUnitType.Star)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0, GridUnitType.Auto)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0, GridUnitType.Auto)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0, GridUnitType.Auto)));

            var valueText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(valueText, 0);
            Grid.SetRow(valueText, 0);
            valueText.Bind(TextBlock.TextProperty, new Binding("UiValue"));
            valueText.Bind(TextBlock.TextAlignmentProperty, new Binding("TextAlignment"));
            grid.Children.Add(valueText);

            // The columns run in this order: add a Y value, add an X value, delete a value.
            grid.Children.Add(CreateCellButton(1, "NeedAddOpenAspectYButton", "AddYAspectValueCommand",
                PlusImageUri, "Добавить значение открытой оси Y (левый боковик таблицы)"));
            grid.Children.Add(CreateCellButton(2, "NeedAddOpenAspectXButton", "AddXAspectValueCommand",
                PlusImageUri, "Добавить значение открытой оси X (шапка таблицы)"));
            grid.Children.Add(CreateCellButton(3, "NeedDelOpenAspectButton", "DelAspectValueCommand",
                MinusImageUri, "Удалить значение открытой оси"));

            border.Child = grid;
            return border;
        }

        private static Button CreateCellButton(int column, string isVisiblePath, string commandPath, string imageUri, string tip)
        {
            var button = new Button();
            button.Classes.Add("dataGridCellButton");
            Grid.SetColumn(button, column);
            Grid.SetRow(button, 0);
            // Each button appears only while its bound flag is true.
            button.Bind(Visual.IsVisibleProperty, new Binding(isVisiblePath));
            button.Bind(Button.CommandProperty, new Binding(commandPath));

            var image = new Image
            {
                Height = 16,
                Source = new Bitmap(AssetLoader.Open(new Uri(imageUri)))
            };
            // The tooltip is attached to the image, so it shows while the pointer is over the
            // image.
            ToolTip.SetTip(image, tip);
            button.Content = image;
            return button;
        }
    }
}
