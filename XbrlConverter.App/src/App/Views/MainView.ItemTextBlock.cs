#pragma warning disable 1591

using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactions.Custom;
using Avalonia.Xaml.Interactivity;

namespace XbrlConverter.App.Views
{
    /// <summary>
    /// MainView
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// The adding trigger's RemoveIfExists never drops the class, so this second trigger drops
        /// it while the item's Role differs from the selected role that the path names.
        /// </summary>
        private static void RemoveClassWhileOtherRole(TextBlock itemTextBlock, string selectedRolePath, INameScope nameScope)
        {
            var otherRoleTrigger = new DataTriggerBehavior
            {
                ComparisonCondition = ComparisonConditionType.NotEqual
            };
            otherRoleTrigger.Bind(DataTriggerBehavior.BindingProperty, new Binding("Role"));
            otherRoleTrigger.Bind(DataTriggerBehavior.ValueProperty,
                new Binding(selectedRolePath)
                {
                    NameScope = new WeakReference<INameScope>(nameScope)
                });
            otherRoleTrigger.Actions.Add(new RemoveClassAction
            {
                StyledElement = itemTextBlock,
                ClassName = "isCurrentlySelected"
            });
            Interaction.GetBehaviors(itemTextBlock).Add(otherRoleTrigger);
        }

        private static Control BuildItemTextBlock(INameScope nameScope)
        {
            // itemTextBlock
            var itemTextBlock = new TextBlock
            {
                Name = "itemTextBlock",
                TextWrapping = TextWrapping.Wrap
            };
            nameScope.Register("itemTextBlock", itemTextBlock);
            itemTextBlock.Bind(TextBlock.TextProperty, new Binding("Label"));

            var selectionTrigger = new DataTriggerBehavior
            {
                ComparisonCondition = ComparisonConditionType.Equal
            };
            selectionTrigger.Bind(DataTriggerBehavior.BindingProperty, new Binding("Role"));
            selectionTrigger.Bind(DataTriggerBehavior.ValueProperty,
                new Binding("#MainViewControl.DataContext.SelectedTable.Role")
                {
                    NameScope = new WeakReference<INameScope>(nameScope)
                });
            selectionTrigger.Actions.Add(new AddClassAction
            {
                StyledElement = itemTextBlock,
                ClassName = "isCurrentlySelected",
                RemoveIfExists = true
            });
            Interaction.GetBehaviors(itemTextBlock).Add(selectionTrigger);

            RemoveClassWhileOtherRole(itemTextBlock, "#MainViewControl.DataContext.SelectedTable.Role", nameScope);

            var toolTipTextBlock = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 1024
            };
            toolTipTextBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
            ToolTip.SetTip(itemTextBlock, toolTipTextBlock);

            var selectedStyle = new Style(x => x.OfType<TextBlock>().Class("isCurrentlySelected"));
            selectedStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.Bold));
            itemTextBlock.Styles.Add(selectedStyle);

            return itemTextBlock;
        }
    }
}
#pragma warning restore 1591
