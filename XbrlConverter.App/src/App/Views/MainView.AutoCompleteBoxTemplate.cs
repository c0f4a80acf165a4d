/*
 * Builds in code the visual tree for an AutoCompleteBox control template. The tree is a root grid
 * holding two things: a bordered row with a text box and a drop-down button, and a popup that
 * hosts a list of suggestions. Each named part is registered in the supplied name scope under the
 * same string as its Name, so the template can be searched by those names. Most sizing, font and
 * color properties are template-bound to the templated control, so values set on the
 * AutoCompleteBox reach the inner controls. Theme values for the glyph and the suggestion list
 * come from dynamic resources. The open button's Click goes to MainView's
 * AutoCompleteBoxButtonOpenPressed handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace XbrlConverter.App.Views;
using Grid = Avalonia.Controls.Grid;

public partial class MainView : UserControl
{
    /// <summary>
    /// Each call creates a new set of controls and returns the root grid, so every templated
    /// instance gets its own tree and its own Click subscription.
    /// </summary>
    private Control BuildAutoCompleteBoxTemplate(AutoCompleteBox owner, INameScope nameScope)
    {
        var layoutRoot = new Grid { Name = "PART_LayoutRoot" };
        // The string passed to Register matches the Name just set; a lookup by that name in this
        // scope returns this grid.
        nameScope.Register("PART_LayoutRoot", layoutRoot);

        var border = new Border();
        layoutRoot.Children.Add(border);
        // This outer border draws the control's frame from the AutoCompleteBox's own brush,
        // thickness and corner radius, which is why the text box and button below are given no
        // border of their own.
        border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty), BindingPriority.Template);
        border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty), BindingPriority.Template);
        border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty), BindingPriority.Template);

        // The star column gives the text box all width left over after the auto column is sized to
        // the open button.
        var innerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
            }
        };
        border.Child = innerGrid;

        var textBox = new TextBox();
        innerGrid.Children.Add(textBox);
        // Grid.Column is an attached property, so it is set here with SetValue rather than through
        // a property on TextBox.
        textBox.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
        textBox.Name = "PART_TextBox";
        nameScope.Register("PART_TextBox", textBox);
        textBox.Classes.Add("autoCompleteBoxTextBox");
        textBox.Bind(TextBox.WatermarkProperty, new TemplateBinding(AutoCompleteBox.WatermarkProperty), BindingPriority.Template);
        // The text box follows the templated control's Width; when that Width is unset (NaN), the
        // text box is auto-sized by its column.
        textBox.Bind(Layoutable.WidthProperty, new TemplateBinding(Layoutable.WidthProperty), BindingPriority.Template);
        textBox.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty), BindingPriority.Template);
        textBox.Bind(TemplatedControl.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
        // Transparent brush, zero thickness and zero radius stop the text box from drawing a
        // second frame inside the outer border.
        textBox.SetValue(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.Transparent), BindingPriority.Template);
        textBox.SetValue(TemplatedControl.BorderThicknessProperty, new Thickness(0), BindingPriority.Template);
        textBox.SetValue(TemplatedControl.CornerRadiusProperty, new CornerRadius(0), BindingPriority.Template);
        textBox.Bind(TemplatedControl.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty), BindingPriority.Template);
        textBox.Bind(TemplatedControl.FontFamilyProperty, new TemplateBinding(TemplatedControl.FontFamilyProperty), BindingPriority.Template);
        textBox.Bind(TemplatedControl.FontWeightProperty, new TemplateBinding(TemplatedControl.FontWeightProperty), BindingPriority.Template);
        textBox.Bind(TemplatedControl.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty), BindingPriority.Template);
        textBox.SetValue(Layoutable.MarginProperty, new Thickness(0), BindingPriority.Template);
        // Forwarding the errors lets validation errors on the AutoCompleteBox appear on the inner
        // text box.
        textBox.Bind(DataValidationErrors.ErrorsProperty, new TemplateBinding(DataValidationErrors.ErrorsProperty), BindingPriority.Template);

        // Matches the Border named PART_BorderElement inside the template of a focused TextBox.
        // Because the style lives in this text box's Styles, it applies only here and keeps focus
        // from bringing back a visible border.
        var focusedTextBoxStyle = new Style
        {
            Selector = Selectors.OfType<TextBox>(null).Class(":focus").Template().OfType<Border>().Name("PART_BorderElement")
        };
        focusedTextBoxStyle.Setters.Add(new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.Transparent)));
        focusedTextBoxStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(0)));
        textBox.Styles.Add(focusedTextBoxStyle);

        // The button sits in the auto-width second column, to the right of the text box.
        var openButton = new Button();
        innerGrid.Children.Add(openButton);
        openButton.Name = "PART_ButtonOpen";
        nameScope.Register("PART_ButtonOpen", openButton);
        openButton.Classes.Add("autoCompleteBoxButtonOpen");
        openButton.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
        openButton.SetValue(Layoutable.MarginProperty, new Thickness(0), BindingPriority.Template);
        openButton.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
        openButton.SetValue(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.Transparent), BindingPriority.Template);
        openButton.SetValue(TemplatedControl.BorderThicknessProperty, new Thickness(0), BindingPriority.Template);
        openButton.SetValue(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
        openButton.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty), BindingPriority.Template);
        openButton.Bind(TemplatedControl.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty), BindingPriority.Template);
        // Each template instance subscribes the same MainView handler, so a click on any
        // instance's button goes to it.
        openButton.Click += AutoCompleteBoxButtonOpenPressed;

        // The glyph is set as the button's content. Because it is not hit-test visible, pointer
        // input reaches the button instead of the 12×12 icon.
        var dropDownGlyph = new PathIcon();
        openButton.SetValue(ContentControl.ContentProperty, dropDownGlyph, BindingPriority.Template);
        dropDownGlyph.Name = "DropDownGlyph";
        nameScope.Register("DropDownGlyph", dropDownGlyph);
        dropDownGlyph.SetValue(Layoutable.UseLayoutRoundingProperty, false, BindingPriority.Template);
        dropDownGlyph.SetValue(InputElement.IsHitTestVisibleProperty, false, BindingPriority.Template);
        dropDownGlyph.SetValue(Layoutable.HeightProperty, 12d, BindingPriority.Template);
        dropDownGlyph.SetValue(Layoutable.WidthProperty, 12d, BindingPriority.Template);
        dropDownGlyph.SetValue(Layoutable.MarginProperty, new Thickness(0, 0, 3, 0), BindingPriority.Template);
        dropDownGlyph.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
        dropDownGlyph.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        dropDownGlyph.SetValue(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent), BindingPriority.Template);
        // The dynamic resource is re-read when resources change, so the glyph color follows theme
        // switches.
        dropDownGlyph.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("ComboBoxItemForegroundDisabled"));
        dropDownGlyph.SetValue(PathIcon.DataProperty, Geometry.Parse("M1939 486L2029 576L1024 1581L19 576L109 486L1024 1401L1939 486Z"), BindingPriority.Template);

        // While the pointer is over the button, this style sets its content presenter's background
        // from its templated parent, the button. Since the button's background is bound to the
        // AutoCompleteBox's, hovering shows no separate hover color.
        var pointerOverButtonStyle = new Style
        {
            Selector = Selectors.OfType<Button>(null).Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter")
        };
        pointerOverButtonStyle.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new TemplateBinding(ContentPresenter.BackgroundProperty)));
        openButton.Styles.Add(pointerOverButtonStyle);

        // The popup is added to the root grid, not the inner grid, so it is outside the text box
        // and button columns.
        var popup = new Popup();
        layoutRoot.Children.Add(popup);
        popup.Name = "PART_Popup";
        nameScope.Register("PART_Popup", popup);
        popup.SetValue(Popup.WindowManagerAddShadowHintProperty, false, BindingPriority.Template);
        // Binding both MinWidth and MaxWidth to the templated control's rendered width pins the
        // drop-down to that width. For example, a box laid out 240 wide gives a 240-wide list, and
        // the value updates after each layout pass.
        popup.Bind(Layoutable.MinWidthProperty, new Binding("Bounds.Width")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        popup.Bind(Layoutable.MaxWidthProperty, new Binding("Bounds.Width")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        // The drop-down height is capped by the AutoCompleteBox's MaxDropDownHeight.
        popup.Bind(Layoutable.MaxHeightProperty, new TemplateBinding(AutoCompleteBox.MaxDropDownHeightProperty), BindingPriority.Template);
        // Light dismiss closes the popup when the user clicks outside it.
        popup.SetValue(Popup.IsLightDismissEnabledProperty, true, BindingPriority.Template);
        // A TemplateBinding with no property resolves to the templated control itself, so the
        // popup is placed relative to the whole AutoCompleteBox.
        popup.Bind(Popup.PlacementTargetProperty, new TemplateBinding(), BindingPriority.Template);

        // This border is the popup's only child and supplies the suggestion list's padding, frame,
        // background and rounded corners from theme resources.
        var suggestionsContainer = new Border();
        popup.Child = suggestionsContainer;
        suggestionsContainer.Name = "PART_SuggestionsContainer";
        nameScope.Register("PART_SuggestionsContainer", suggestionsContainer);
        suggestionsContainer.Bind(Decorator.PaddingProperty, new DynamicResourceExtension("AutoCompleteListMargin"));
        suggestionsContainer.Bind(Border.BorderThicknessProperty, new DynamicResourceExtension("AutoCompleteListBorderThemeThickness"));
        suggestionsContainer.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("AutoCompleteBoxSuggestionsListBorderBrush"));
        suggestionsContainer.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AutoCompleteBoxSuggestionsListBackground"));
        suggestionsContainer.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("OverlayCornerRadius"));

        // The suggestion ListBox is registered as PART_SelectingItemsControl. It draws each item
        // with the AutoCompleteBox's ItemTemplate.
        var suggestionsList = new ListBox();
        suggestionsContainer.Child = suggestionsList;
        suggestionsList.Name = "PART_SelectingItemsControl";
        nameScope.Register("PART_SelectingItemsControl", suggestionsList);
        // With no border and a transparent background, only the container's frame and background
        // show around the items.
        suggestionsList.SetValue(TemplatedControl.BorderThicknessProperty, new Thickness(0), BindingPriority.Template);
        suggestionsList.SetValue(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent), BindingPriority.Template);
        suggestionsList.Bind(ItemsControl.ItemTemplateProperty, new TemplateBinding(AutoCompleteBox.ItemTemplateProperty), BindingPriority.Template);
        suggestionsList.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("AutoCompleteListPadding"));

        return layoutRoot;
    }
}
