/*
 * Builds the tree-table part of the main view in code. It shows a centred placeholder until tables
 * are loaded, then a searchable report selector, a cube picker, a TreeDataGrid, and a bottom strip
 * for unit and decimals with save buttons. The root grid takes the main view's DataContext through
 * a named-element binding resolved in the view's own name scope, and every child binds to
 * view-model paths through that inherited context. The controls are registered in a separate name
 * scope created for this subtree.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using XbrlConverter.App.Behaviors;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model.Tree;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Returns the finished root grid without attaching it anywhere. The resources looked up
        /// with FindResource here must be reachable from this control when it runs.
        /// </summary>
        private Grid BuildTreesView()
        {
            // The fresh scope keeps names registered below local to this subtree. The
            // WeakReference lets bindings reach the view's scope without holding the view alive.
            var nameScope = new NameScope();
            var viewScope = new WeakReference<INameScope>(NameScope.GetNameScope(this));

            var root = new Grid();
            NameScope.SetNameScope(root, nameScope);
            // "#MainViewControl" is resolved in viewScope, not in nameScope, because the root's
            // own scope has no such name. Children then inherit this DataContext.
            root.Bind(DataContextProperty, new Binding("#MainViewControl.DataContext") { NameScope = viewScope });

            var placeholder = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Text = "Откройте или создайте пакет отчетности",
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumnSpan(placeholder, 1);
            // The placeholder uses the inverted TablesLoaded flag and tablesGrid uses the flag
            // directly, so the two swap as the flag changes.
            placeholder.Bind(IsVisibleProperty, new Binding("TablesLoaded")
            {
                Converter = (IValueConverter)this.FindResource("InverseBooleanConverter")
            });
            root.Children.Add(placeholder);

            // The rows hold, in order, the report selector, the cube panel, the grid (which takes
            // the remaining height), and the unit strip.
            var tablesGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") };
            tablesGrid.Bind(IsVisibleProperty, new Binding("TablesLoaded"));
            root.Children.Add(tablesGrid);

            // A zero prefix length and zero delay make the list populate at once, even with empty
            // text, so the box acts like a combo box. ContainsOrdinal matches typed text anywhere
            // in Label, case-sensitively.
            var treeAutoCompleteBox = new AutoCompleteBox
            {
                Name = "TreeAutoCompleteBox",
                Margin = new Thickness(2),
                ValueMemberBinding = new Binding("Label"),
                FilterMode = AutoCompleteFilterMode.ContainsOrdinal,
                Watermark = "Выберите отчет",
                MinimumPopulateDelay = TimeSpan.Zero,
                MinimumPrefixLength = 0
            };
            treeAutoCompleteBox.Classes.Add("comboBoxLike");
            nameScope.Register("TreeAutoCompleteBox", treeAutoCompleteBox);
            Grid.SetRow(treeAutoCompleteBox, 0);
            treeAutoCompleteBox.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("TreeRoles"));
            treeAutoCompleteBox.Bind(AutoCompleteBox.SelectedItemProperty, new Binding("SelectedTreeRoleUi", BindingMode.TwoWay));
            treeAutoCompleteBox.KeyDown += AutoCompleteBoxKeyDown;
            treeAutoCompleteBox.GotFocus += AutoCompleteBoxGotFocus;
            treeAutoCompleteBox.Bind(AutoCompleteBox.IsDropDownOpenProperty, new Binding("SelectedTreeRoleIsOpen", BindingMode.TwoWay));
            treeAutoCompleteBox.Bind(ToolTip.ShowDelayProperty, new Binding("ToolTipDelayTree"));
            var roleToolTip = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 1024 };
            // The tooltip reads SelectedTreeRole through the view's scope rather than
            // SelectedTreeRoleUi, so it shows the model-side selection's label.
            roleToolTip.Bind(TextBlock.TextProperty, new Binding("#MainViewControl.DataContext.SelectedTreeRole.Label") { NameScope = viewScope });
            ToolTip.SetTip(treeAutoCompleteBox, roleToolTip);
            // The lambda ignores its arguments, so every item gets the same BuildRoleItem content,
            // and that content binds against the item as its DataContext.
            treeAutoCompleteBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildRoleItem());
            tablesGrid.Children.Add(treeAutoCompleteBox);

            var treeCubePanel = new Grid { Name = "treeCubePanel", RowDefinitions = new RowDefinitions("Auto,*") };
            nameScope.Register("treeCubePanel", treeCubePanel);
            Grid.SetRow(treeCubePanel, 1);
            // The cube row and its header show only while NullToBooleanConverter turns
            // SelectedTreeRole into true.
            treeCubePanel.Bind(IsVisibleProperty, new Binding("SelectedTreeRole")
            {
                Converter = (IValueConverter)this.FindResource("NullToBooleanConverter")
            });
            tablesGrid.Children.Add(treeCubePanel);

            var cubeGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            Grid.SetRow(cubeGrid, 0);
            treeCubePanel.Children.Add(cubeGrid);

            var cubeLabel = new TextBlock
            {
                Text = "Куб:",
                Margin = new Thickness(5, 5, 0, 5),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(cubeLabel, 0);
            cubeGrid.Children.Add(cubeLabel);

            var cubesComboBox = new ComboBox
            {
                Name = "ComboBoxTreeCubes",
                Margin = new Thickness(5, 5, 2, 5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Center,
                ItemTemplate = (IDataTemplate)this.FindResource("TablesComboBox")
            };
            nameScope.Register("ComboBoxTreeCubes", cubesComboBox);
            Grid.SetColumn(cubesComboBox, 1);
            cubesComboBox.Bind(ComboBox.ItemsSourceProperty, new Binding("TreeCubes"));
            cubesComboBox.Bind(ComboBox.SelectedItemProperty, new Binding("SelectedTreeCube", BindingMode.TwoWay));
            var cubeToolTip = new TextBlock { MaxWidth = 1024, TextWrapping = TextWrapping.Wrap };
            // A relative path, so it resolves against the inherited view-model context rather than
            // the combo box's items.
            cubeToolTip.Bind(TextBlock.TextProperty, new Binding("SelectedTreeCube.Label"));
            ToolTip.SetTip(cubesComboBox, cubeToolTip);
            cubeGrid.Children.Add(cubesComboBox);

            var treeDataGrid = new TreeDataGrid { Name = "treeDataGrid" };
            nameScope.Register("treeDataGrid", treeDataGrid);
            Grid.SetRow(treeDataGrid, 2);
            treeDataGrid.DoubleTapped += TreeDataGridDoubleTappedEvent;
            // The attached behavior receives TreeSearchId, and the grid's rows come from
            // TreeCubesH.
            treeDataGrid.Bind(GridSearchIdPositioningBehavior.SearchIdProperty, new Binding("TreeSearchId"));
            treeDataGrid.Bind(TreeDataGrid.SourceProperty, new Binding("TreeCubesH"));
            // Each style paints any Grid inside the TreeDataGrid that carries the class. Later
            // styles take precedence on conflict, so a cell with both found classes ends up Yellow
            // rather than LightYellow.
            treeDataGrid.Styles.Add(CreateCellStyle("cellIsNotEdiatble", Brushes.LightGray));
            treeDataGrid.Styles.Add(CreateCellStyle("cellHasFoundCellId", Brushes.LightYellow));
            treeDataGrid.Styles.Add(CreateCellStyle("cellIsSelectedFoundCell", Brushes.Yellow));
            // Templates here are picked by data type. TreeEmptyCellValue cells get only a border
            // drawing grid lines.
            treeDataGrid.DataTemplates.Add(CreateTreeCellValueTemplate());
            treeDataGrid.DataTemplates.Add(new FuncDataTemplate<TreeEmptyCellValue>((_, _) => BuildGridLinesBorder()));
            // Keyed templates stored in the grid's resources are found by key lookups made from
            // inside the grid.
            treeDataGrid.Resources.Add("HeaderValue", CreateTreeItemTemplate());
            treeDataGrid.Resources.Add("CellValue", XbrlConverter.InitializeComponent.BuildPointerTrackingTemplate(this));
            treeDataGrid.Resources.Add("EditCellValue", CreateEditCellValueTemplate());
            tablesGrid.Children.Add(treeDataGrid);

            var unitPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0) };
            Grid.SetRow(unitPanel, 3);
            tablesGrid.Children.Add(unitPanel);

            unitPanel.Children.Add(new TextBlock
            {
                Text = "Единица измерения:",
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Center
            });

            var unitsComboBox = new ComboBox { Name = "TreeUnitsComboBox", MinWidth = 100, Margin = new Thickness(2) };
            nameScope.Register("TreeUnitsComboBox", unitsComboBox);
            unitsComboBox.Bind(ComboBox.ItemsSourceProperty, new Binding("AllUnits"));
            // Binds SelectedValue rather than SelectedItem, two-way with TreeSelectedUnit.
            // TreeCanChangeUnit gates editing.
            unitsComboBox.Bind(ComboBox.SelectedValueProperty, new Binding("TreeSelectedUnit", BindingMode.TwoWay));
            unitsComboBox.Bind(IsEnabledProperty, new Binding("TreeCanChangeUnit"));
            unitsComboBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildUnitItem());
            unitPanel.Children.Add(unitsComboBox);

            unitPanel.Children.Add(CreateSaveButton("TreeSaveUnitCommand"));

            unitPanel.Children.Add(new TextBlock
            {
                Text = "Разрядность:",
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Center
            });

            // FormatString "0" displays whole numbers only.
            var decimalsUpDown = new NumericUpDown { Margin = new Thickness(2), MinWidth = 200, FormatString = "0" };
            decimalsUpDown.Bind(NumericUpDown.ValueProperty, new Binding("TreeDecimals"));
            decimalsUpDown.Bind(IsEnabledProperty, new Binding("TreeCanChangeDecimals"));
            unitPanel.Children.Add(decimalsUpDown);

            unitPanel.Children.Add(CreateSaveButton("TreeSaveDecimalCommand"));

            return root;
        }

        /// <summary>
        /// The command path is resolved against the DataContext the button inherits once it is
        /// placed in the tree. Both save buttons in this view come from here.
        /// </summary>
        private Button CreateSaveButton(string commandPath)
        {
            var icon = new PathIcon
            {
                Width = 16,
                Height = 16,
                Data = (Geometry)this.FindResource("Save1Geometry")
            };
            // Follows the nearest ancestor's Foreground, so the icon recolours with the button's
            // states.
            icon.Bind(ForegroundProperty, new Binding("$parent.Foreground"));

            var button = new Button { Content = icon };
            button.Classes.Add("toolbarButton");
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            ToolTip.SetTip(button, "Установить для всех значений отчета");
            return button;
        }

        /// <summary>
        /// Builds a style that matches any Grid carrying className and sets its Background to the
        /// given brush.
        /// </summary>
        private static Style CreateCellStyle(string className, IBrush background)
        {
            var style = new Style(x => x.OfType<Grid>().Class(className));
            style.Setters.Add(new Setter(Panel.BackgroundProperty, background));
            return style;
        }
    }
}
