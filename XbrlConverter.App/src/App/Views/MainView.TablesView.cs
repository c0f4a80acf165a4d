/*
 * Builds the tables tab of the main view in code. It holds an empty-state message, a report
 * picker, a Z-axis panel, a header strip, the TreeDataGrid of table cells, and a bar for unit and
 * decimals. Every control shares one name scope created at the start, and every binding made
 * through CreateBinding carries that scope, so "#Name" paths find the controls registered in it.
 * The root's DataContext follows the MainViewControl's DataContext, and plain paths resolve
 * against that inherited object. All registrations happen before the scope is completed at the
 * end.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using XbrlConverter.App.Behaviors;
using XbrlConverter.Model;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {
        private Control BuildTablesView()
        {
            // GetNameScope returns the scope attached to this view, if any. When there is none, a
            // standalone NameScope is used instead of a ChildNameScope over it.
            INameScope parentScope = NameScope.GetNameScope(this);
            INameScope nameScope = parentScope != null ? new ChildNameScope(parentScope) : new NameScope();

            var root = new Grid();
            NameScope.SetNameScope(root, nameScope);
            // Pulling the DataContext from MainViewControl lets descendants inherit it, so
            // bindings such as "Tables" or "TableSource" resolve against that object.
            root.Bind(StyledElement.DataContextProperty, CreateBinding("#MainViewControl.DataContext", nameScope));

            var emptyText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Откройте или создайте пакет отчетности",
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumnSpan(emptyText, 1);
            // The text and tablesGrid are both driven by TablesLoaded, but this binding goes
            // through the InverseBooleanConverter resource, which is looked up from this view.
            var notLoadedBinding = CreateBinding("TablesLoaded", nameScope);
            notLoadedBinding.Converter = this.FindResource("InverseBooleanConverter") as IValueConverter;
            emptyText.Bind(Visual.IsVisibleProperty, notLoadedBinding);
            root.Children.Add(emptyText);

            // Rows are, in order: report picker, Z panel, header strip, the grid taking all
            // remaining height, and the unit/decimals bar.
            var tablesGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto") };
            tablesGrid.Bind(Visual.IsVisibleProperty, CreateBinding("TablesLoaded", nameScope));
            root.Children.Add(tablesGrid);

            // With a zero populate delay and a prefix length of 0, the list fills at once, even on
            // empty text. Items are matched by an ordinal substring search on their Label.
            var tableBox = new AutoCompleteBox
            {
                Name = "TableAutoCompleteBox",
                Margin = new Thickness(2),
                ValueMemberBinding = CreateBinding("Label", nameScope),
                FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
                Watermark = "Выберите отчет",
                MinimumPopulateDelay = TimeSpan.Zero,
                MinimumPrefixLength = 0
            };
            tableBox.Classes.Add("comboBoxLike");
            // Code-built controls are not registered by their Name alone, so the box is added to
            // the shared scope explicitly.
            nameScope.Register("TableAutoCompleteBox", tableBox);
            Grid.SetRow(tableBox, 0);
            tableBox.Bind(AutoCompleteBox.ItemsSourceProperty, CreateBinding("Tables", nameScope));
            // SelectedItem is two-way with SelectedTableUi, while Text only flows from
            // SelectedTableText into the box, so typed text is not written back.
            tableBox.Bind(AutoCompleteBox.SelectedItemProperty, CreateBinding("SelectedTableUi", nameScope, BindingMode.TwoWay));
            tableBox.Bind(AutoCompleteBox.TextProperty, CreateBinding("SelectedTableText", nameScope, BindingMode.OneWay));
            tableBox.KeyDown += AutoCompleteBoxKeyDown;
            tableBox.GotFocus += AutoCompleteBoxGotFocus;
            tableBox.Bind(AutoCompleteBox.IsDropDownOpenProperty, CreateBinding("SelectedTableIsOpen", nameScope, BindingMode.TwoWay));
            tableBox.Bind(ToolTip.ShowDelayProperty, CreateBinding("ToolTipDelay", nameScope));
            var tableTip = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 1024 };
            // The tooltip shows the selected table's full Label through the MainViewControl path,
            // wrapped at 1024 pixels.
            tableTip.Bind(TextBlock.TextProperty, CreateBinding("#MainViewControl.DataContext.SelectedTable.Label", nameScope));
            ToolTip.SetTip(tableBox, tableTip);
            // Each generated item gets its own ChildNameScope over the shared scope, rather than
            // sharing the shared scope directly.
            tableBox.ItemTemplate = new FuncDataTemplate(_ => true, (_, _) => BuildItemTextBlock(new ChildNameScope(nameScope)));
            tablesGrid.Children.Add(tableBox);

            var zPanel = new StackPanel
            {
                Margin = new Thickness(0, 0, 2, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            zPanel.Bind(Visual.IsVisibleProperty, CreateBinding("AxisZExists", nameScope));
            Grid.SetRow(zPanel, 1);
            // The panel's children are not fixed here; the view model's ZPanel value is handed to
            // PanelAddContentBehavior.
            zPanel.Bind(PanelAddContentBehavior.ContentProperty, CreateBinding("ZPanel", nameScope));
            tablesGrid.Children.Add(zPanel);

            var headersScroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden };
            Grid.SetRow(headersScroll, 2);
            // With its scrollbar hidden, the header strip cannot be scrolled on its own and takes
            // its offset from the grid's Scroll. The "#tablesDataGrid" name resolves through the
            // shared scope, where the grid is registered below.
            headersScroll.Bind(ScrollViewer.OffsetProperty, CreateBinding("#tablesDataGrid.Scroll.Offset", nameScope));
            var headersPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Left };
            // The panel's DataContext is the grid control itself, and its width follows the grid's
            // width. Its content is the TableHeaders of the grid's DataContext.
            headersPanel.Bind(StyledElement.DataContextProperty, CreateBinding("#tablesDataGrid", nameScope));
            headersPanel.Bind(Layoutable.WidthProperty, CreateBinding("#tablesDataGrid.Width", nameScope));
            headersPanel.Bind(PanelAddContentBehavior.ContentProperty, CreateBinding("#tablesDataGrid.DataContext.TableHeaders", nameScope));
            // Headers here use the same BuildTableCell template and found-cell highlight colours
            // as header cells inside the grid.
            headersPanel.DataTemplates.Add(new FuncDataTemplate<TableCellHeader>((_, _) => BuildTableCell()));
            headersPanel.Styles.Add(CreateGridBackgroundStyle("cellHasFoundCellId", Colors.LightYellow));
            headersPanel.Styles.Add(CreateGridBackgroundStyle("cellIsSelectedFoundCell", Colors.Yellow));
            headersScroll.Content = headersPanel;
            tablesGrid.Children.Add(headersScroll);

            var tablesDataGrid = new TreeDataGrid
            {
                Name = "tablesDataGrid",
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
            nameScope.Register("tablesDataGrid", tablesDataGrid);
            Grid.SetRow(tablesDataGrid, 3);
            tablesDataGrid.DoubleTapped += TreeDataGridDoubleTappedEvent;
            // OneWayToSource pushes the grid's Scroll object into TableDataGridScroll, and nothing
            // flows back.
            tablesDataGrid.Bind(TreeDataGrid.ScrollProperty, CreateBinding("TableDataGridScroll", nameScope, BindingMode.OneWayToSource));
            tablesDataGrid.Bind(TreeDataGrid.SourceProperty, CreateBinding("TableSource", nameScope));
            // The positioning behaviors receive the current SearchId and the selected formula
            // error index through these attached properties.
            tablesDataGrid.Bind(GridSearchIdPositioningBehavior.SearchIdProperty, CreateBinding("SearchId", nameScope));
            tablesDataGrid.Bind(GridFormulaErrorPositioningBehavior.SelectedFormulaValueProperty, CreateBinding("AssertionLogControlVM.SelectedFormulaErrorIndex", nameScope));
            // Each cell's template is chosen by its runtime type: empty header, header, or value.
            tablesDataGrid.DataTemplates.Add(new FuncDataTemplate<TableCellEmptyHeader>((_, _) => BuildEmptyTableCell()));
            tablesDataGrid.DataTemplates.Add(new FuncDataTemplate<TableCellHeader>((_, _) => BuildTableCell()));
            tablesDataGrid.DataTemplates.Add(new FuncDataTemplate<TableCellValue>((_, _) => XbrlConverter.InitializeComponent.BuildTableCellView()));
            // For styles of equal specificity, the one added later wins. A Grid carrying both
            // found-cell classes therefore shows Yellow rather than LightYellow.
            tablesDataGrid.Styles.Add(CreateGridBackgroundStyle("cellIsNotEdiatble", Colors.LightGray));
            tablesDataGrid.Styles.Add(CreateGridBackgroundStyle("cellHasFoundCellId", Colors.LightYellow));
            tablesDataGrid.Styles.Add(CreateGridBackgroundStyle("cellIsSelectedFoundCell", Colors.Yellow));
            tablesDataGrid.Styles.Add(CreateGridBackgroundStyle("cellIsSelectedFormulaErrorCell", Colors.Pink));
            // A Border with the "redBorder" class gets a 1-pixel red outline.
            var redBorderStyle = new Style(x => x.OfType<Border>().Class("redBorder"));
            redBorderStyle.Setters.Add(new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(Colors.Red)));
            redBorderStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
            tablesDataGrid.Styles.Add(redBorderStyle);
            var columnHeaderStyle = new Style(x => x.OfType<TreeDataGridColumnHeader>());
            columnHeaderStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
            tablesDataGrid.Styles.Add(columnHeaderStyle);
            // A zero-width PART_Resizer thumb leaves nothing to drag, so columns cannot be resized
            // from the header.
            var resizerStyle = new Style(x => x.OfType<TreeDataGridColumnHeader>().Template().OfType<Thumb>().Name("PART_Resizer"));
            resizerStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 0d));
            tablesDataGrid.Styles.Add(resizerStyle);
            // Stretching the inner PART_ContentPresenter lets cell content fill the whole row
            // height instead of centring.
            var contentPresenterStyle = new Style(x => x.OfType<ContentPresenter>().Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"));
            contentPresenterStyle.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch));
            tablesDataGrid.Styles.Add(contentPresenterStyle);
            // Lookups of the keys "CellValue" and "EditCellValue" made from inside the grid find
            // these entries.
            tablesDataGrid.Resources.Add("CellValue", XbrlConverter.InitializeComponent.BuildPointerTrackingTemplate(this));
            tablesDataGrid.Resources.Add("EditCellValue", CreateEditCellValueTemplate());
            tablesGrid.Children.Add(tablesDataGrid);

            var valuesBar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0)
            };
            Grid.SetRow(valuesBar, 4);
            valuesBar.Children.Add(new TextBlock
            {
                Text = "Единица измерения:",
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Center
            });

            // The unit list comes from AllUnits. The choice is two-way with TableSelectedUnit, and
            // CanChangeUnit switches the box on or off.
            var unitsComboBox = new ComboBox
            {
                Name = "UnitsComboBox",
                MinWidth = 100,
                Margin = new Thickness(2)
            };
            nameScope.Register("UnitsComboBox", unitsComboBox);
            unitsComboBox.Bind(ItemsControl.ItemsSourceProperty, CreateBinding("AllUnits", nameScope));
            unitsComboBox.Bind(SelectingItemsControl.SelectedValueProperty, CreateBinding("TableSelectedUnit", nameScope, BindingMode.TwoWay));
            unitsComboBox.Bind(InputElement.IsEnabledProperty, CreateBinding("CanChangeUnit", nameScope));
            unitsComboBox.ItemTemplate = new FuncDataTemplate(_ => true, (_, _) => BuildUnitItem());
            valuesBar.Children.Add(unitsComboBox);
            // The button invokes SaveUnitCommand; its tooltip reads "Set for all report values".
            valuesBar.Children.Add(CreateSaveButton("SaveUnitCommand", "Установить для всех значений отчета", nameScope));

            valuesBar.Children.Add(new TextBlock
            {
                Text = "Разрядность:",
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Center
            });

            // FormatString "0" shows the value with no fractional digits, so 2.0 displays as "2".
            var decimalsUpDown = new NumericUpDown
            {
                Margin = new Thickness(2),
                MinWidth = 200,
                FormatString = "0"
            };
            // The value follows TableDecimals, and CanChangeDecimals enables or disables the
            // control.
            decimalsUpDown.Bind(NumericUpDown.ValueProperty, CreateBinding("TableDecimals", nameScope));
            decimalsUpDown.Bind(InputElement.IsEnabledProperty, CreateBinding("CanChangeDecimals", nameScope));
            valuesBar.Children.Add(decimalsUpDown);
            valuesBar.Children.Add(CreateSaveButton("SaveDecimalCommand", "Установить для всех значений отчета", nameScope));
            tablesGrid.Children.Add(valuesBar);

            // Completing the scope marks that no further names will be registered; every named
            // control above has been added by now.
            nameScope.Complete();
            return root;
        }

        /// <summary>
        /// Makes a toolbar-styled button whose command is bound by path through the shared scope,
        /// with a fixed tooltip string. Its 16-pixel icon takes its Foreground from its parent
        /// control and its shape from the Save1Geometry resource.
        /// </summary>
        private Button CreateSaveButton(string commandPath, string toolTip, INameScope nameScope)
        {
            var button = new Button();
            button.Classes.Add("toolbarButton");
            button.Bind(Button.CommandProperty, CreateBinding(commandPath, nameScope));
            ToolTip.SetTip(button, toolTip);
            var icon = new PathIcon
            {
                Width = 16,
                Height = 16
            };
            icon.Bind(TemplatedControl.ForegroundProperty, CreateBinding("$parent.Foreground", nameScope));
            icon.Data = this.FindResource("Save1Geometry") as Geometry;
            button.Content = icon;
            return button;
        }

        /// <summary>
        /// Returns a style that gives any Grid carrying the named class a solid immutable
        /// background of the given colour.
        /// </summary>
        private static Style CreateGridBackgroundStyle(string className, Color color)
        {
            var style = new Style(x => x.OfType<Grid>().Class(className));
            style.Setters.Add(new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(color)));
            return style;
        }

        /// <summary>
        /// The binding holds the scope only through a WeakReference, so a binding does not keep the
        /// scope alive. BindingMode.Default leaves the direction to the target property's own
        /// default.
        /// </summary>
        private static Binding CreateBinding(string path, INameScope nameScope, BindingMode mode = BindingMode.Default)
        {
            return new Binding(path, mode) { NameScope = new WeakReference<INameScope>(nameScope) };
        }
    }
}
