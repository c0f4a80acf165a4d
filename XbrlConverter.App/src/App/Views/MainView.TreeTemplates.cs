/*
 * Builds in code the Avalonia controls and data templates for the tree view's rows and cells. The
 * role entry binds its label and compares its own Role with the view's selected tree role, using
 * behaviors to toggle a class that a local style renders bold. The other builders frame cells with
 * right and bottom grid lines whose brush comes from a theme resource. TreeItem rows get CSS-like
 * classes from their found-cell flags, and TreeCellValue cells delegate their content to
 * BuildTreeCellValueContent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;
using System;
using System.Linq;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {
        // Role entry: the label, shown bold while its role is the selected tree role.
        private Control BuildRoleItem()
        {
            var itemTextBlock = new TextBlock
            {
                Name = "itemTextBlock",
                TextWrapping = TextWrapping.Wrap
            };
            itemTextBlock.Bind(TextBlock.TextProperty, new Binding("Label"));

            // Fires when the item's Role equals the selected role, as an Equal comparison between
            // the Binding and Value properties.
            var roleTrigger = new DataTriggerBehavior
            {
                ComparisonCondition = ComparisonConditionType.Equal
            };
            roleTrigger.Bind(DataTriggerBehavior.BindingProperty, new Binding("Role"));
            // The element-name lookup for #MainViewControl needs a name scope, so the view's own
            // scope is supplied here and held weakly.
            roleTrigger.Bind(DataTriggerBehavior.ValueProperty, new Binding("#MainViewControl.DataContext.SelectedTreeRole.Role")
            {
                NameScope = new WeakReference<INameScope?>(Avalonia.Controls.NameScope.GetNameScope(this))
            });
            // RemoveIfExists keeps the class from being added twice; a second trigger drops it so
            // the bold style clears when another role is selected instead of staying applied.
            roleTrigger.Actions.Add(new AddClassAction
            {
                StyledElement = itemTextBlock,
                ClassName = "isCurrentlySelected",
                RemoveIfExists = true
            });
            Interaction.GetBehaviors(itemTextBlock).Add(roleTrigger);

            RemoveClassWhileOtherRole(itemTextBlock, "#MainViewControl.DataContext.SelectedTreeRole.Role", Avalonia.Controls.NameScope.GetNameScope(this));

            // A separate tooltip block is used so that long labels wrap at 1024 pixels instead of
            // stretching into one wide line.
            var tipTextBlock = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 1024
            };
            tipTextBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
            ToolTip.SetTip(itemTextBlock, tipTextBlock);

            // The style lives on the text block itself, so bolding follows the isCurrentlySelected
            // class on this element alone.
            var selectedStyle = new Style(x => x.OfType<TextBlock>().Class("isCurrentlySelected"));
            selectedStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.Bold));
            itemTextBlock.Styles.Add(selectedStyle);

            return itemTextBlock;
        }

        // Cell frame drawing the right and bottom grid lines.
        private static Control BuildGridLinesBorder()
        {
            var border = new Border
            {
                BorderThickness = new Thickness(0, 0, 1, 1)
            };
            // A resource observable keeps the brush updated if the TreeDataGridGridLinesBrush
            // resource changes, for example on a theme switch.
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("TreeDataGridGridLinesBrush"));
            return border;
        }

        private static IDataTemplate CreateTreeItemTemplate()
        {
            return new FuncDataTemplate<TreeItem>((item, scope) =>
            {
                // This uses the same right-and-bottom line frame as BuildGridLinesBorder, built
                // inline for each item.
                var border = new Border
                {
                    BorderThickness = new Thickness(0, 0, 1, 1)
                };
                border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("TreeDataGridGridLinesBrush"));

                var grid = new Grid();
                // Each class is present only while its bound boolean is true, so a row can carry
                // both, one or neither.
                grid.BindClass("cellHasFoundCellId", new Binding("HasFoundCellId"), null);
                grid.BindClass("cellIsSelectedFoundCell", new Binding("IsSelectedFoundCell"), null);
                // A single row holds the label, which stretches across the cell and is vertically
                // centered.
                grid.RowDefinitions.Add(new RowDefinition());
                border.Child = grid;

                var label = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };
                Grid.SetRow(label, 0);
                label.Bind(TextBlock.TextProperty, new Binding("Label"));
                label.Bind(ToolTip.TipProperty, new Binding("ToolTip"));
                grid.Children.Add(label);

                return border;
            });
        }

        private static IDataTemplate CreateTreeCellValueTemplate()
        {
            // Each TreeCellValue's control is built entirely by BuildTreeCellValueContent; the
            // scope argument is unused.
            return new FuncDataTemplate<TreeCellValue>((value, scope) => BuildTreeCellValueContent(value));
        }
    }
}
