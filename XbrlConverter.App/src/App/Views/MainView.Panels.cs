using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using XbrlConverter.App.UIDialogs;
using XbrlConverter.Model;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;

    /// <summary>
    /// The templates, resources and Dock panels BuildLayout names; each panel is bound to the main view
    /// model (or its panel view model).
    /// </summary>
    public partial class MainView
    {
        private object BuildComboBoxLikeTemplate(IServiceProvider serviceProvider)
        {
            var nameScope = new NameScope();
            return new TemplateResult<Control>(BuildAutoCompleteBoxTemplate(null, nameScope), nameScope);
        }

        private object BuildTableCellValueResource(IServiceProvider serviceProvider) => XbrlConverter.InitializeComponent.BuildTableCellValueTemplate();

        private object BuildFootNotesResource(IServiceProvider serviceProvider)
        {
            return new FuncDataTemplate<FootNoteVM>((_, _) =>
            {
                var textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };
                textBlock.Bind(TextBlock.TextProperty, new Binding("Value"));
                return textBlock;
            });
        }

        private IDataTemplate CreateEditCellValueTemplate() => new FuncDataTemplate<object>((_, _) => BuildFactValueEditor());

        private static Control BuildUnitItem()
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Measure"));
            return textBlock;
        }

        private static Control BuildTreeCellValueContent(TreeCellValue value) => XbrlConverter.InitializeComponent.BuildTableCellView();

        private object BuildTableDocumentContent(IServiceProvider serviceProvider) => ToolContent(BuildTablesView());

        private object BuildTreeDocumentContent(IServiceProvider serviceProvider) => ToolContent(BuildTreesView());

        private object BuildFilterToolContent(IServiceProvider serviceProvider) => ToolContent(BuildFilterControls);

        private object BuildDocumentationToolContent(IServiceProvider serviceProvider) => ToolContent(BuildDocControl);

        private object BuildSearchToolContent(IServiceProvider serviceProvider) => ToolContent(BuildSearchControlsGrid);

        private object BuildPackagePropertyToolContent(IServiceProvider serviceProvider) => ToolContent((Control)PackageInfoTemplate.Build(new ViewRootProvider(this)));

        private object BuildAttachedFilesToolContent(IServiceProvider serviceProvider) => ToolContent(new PackageFilesControl(), "DataContext.PackageFilesControlVM");

        private object BuildLoadLogToolContent(IServiceProvider serviceProvider) => ToolContent(new LoadLogControl(), "DataContext.LogLoadControlVM");

        private object BuildPeriodsCompareLogToolContent(IServiceProvider serviceProvider) => ToolContent(new PeriodCompareLogControl(), "DataContext.PeriodCompareLogControlVM");

        private object BuildValidationXbrlCsvLogToolContent(IServiceProvider serviceProvider) => ToolContent(new XbrlCsvLogControl(), "DataContext");

        /// <summary>
        /// Previous periods of the package: the periods and the add / edit / delete commands of PackagePeriodsControlVM.
        /// </summary>
        private object BuildPrevPeriodsToolContent(IServiceProvider serviceProvider)
        {
            var periods = CreateDataGrid("ContextPeriods", null);
            var root = CreateToolGrid(periods,
                CreateToolButton("AddPeriodToPackageCommand", "Добавить"),
                CreateToolButton("EditPeriodToPackageCommand", "Изменить", periods),
                CreateToolButton("DeletePeriodToPackageCommand", "Удалить", periods));
            return ToolContent(root, "DataContext.PackagePeriodsControlVM");
        }

        /// <summary>
        /// Assertion log: the assertions, the details of the selected one and their messages, with export to Excel.
        /// </summary>
        private object BuildAssertionLogToolContent(IServiceProvider serviceProvider)
        {
            var grids = new Grid { RowDefinitions = new RowDefinitions("*,*,*") };
            grids.Children.Add(CreateDataGrid("AssertionLog", "CurrentAssertionLogEntry"));
            var details = CreateDataGrid("Details", "CurrentAssertionLogDetail");
            Grid.SetRow(details, 1);
            grids.Children.Add(details);
            var messages = CreateDataGrid("Messages", null);
            Grid.SetRow(messages, 2);
            grids.Children.Add(messages);
            var root = CreateToolGrid(grids,
                CreateToolButton("ExportAssertionLogToExcelCommand", "Выгрузить журнал"),
                CreateToolButton("ExportDetailsToExcelCommand", "Выгрузить детали"),
                CreateToolButton("ExportMessagesToExcelCommand", "Выгрузить сообщения"));
            return ToolContent(root, "DataContext.AssertionLogControlVM");
        }

        /// <summary>
        /// Comments (footnotes) of the report: the list, the footnote commands and the editor (AddFootNote) while
        /// a footnote is being written.
        /// </summary>
        private object BuildCommentToolContent(IServiceProvider serviceProvider)
        {
            var list = new ListBox { ItemTemplate = this.FindResource("ListItemFootNotes") as IDataTemplate };
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding("ListFootNotes"));
            list.Bind(ListBox.SelectedItemProperty, new Binding("SelectedFootNoteItem", BindingMode.TwoWay));
            var editor = new AddFootNote();
            editor.Bind(IsVisibleProperty, new Binding("AddFootNoteVisibility"));
            var body = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
            body.Children.Add(list);
            Grid.SetRow(editor, 1);
            body.Children.Add(editor);
            var root = CreateToolGrid(body,
                CreateToolButton("NewFootNoteCommand", "Создать"),
                CreateToolButton("EditFootNoteCommand", "Изменить"),
                CreateToolButton("DeleteFootNoteCommand", "Удалить"),
                CreateToolButton("LinkFootNoteCommand", "Привязать"),
                CreateToolButton("UnLinkFootNoteCommand", "Отвязать"));
            return ToolContent(root, "DataContext");
        }

        private object ToolContent(Func<INameScope, Control> build)
        {
            var nameScope = new ChildNameScope(NameScope.GetNameScope(this));
            var control = build(nameScope);
            NameScope.SetNameScope(control, nameScope);
            nameScope.Complete();
            return ToolContent(control);
        }

        private object ToolContent(Control control, string dataContextPath)
        {
            control.Bind(DataContextProperty, CreateMainViewBinding(dataContextPath));
            return ToolContent(control);
        }

        private static object ToolContent(Control control) => new TemplateResult<Control>(control, NameScope.GetNameScope(control) ?? new NameScope());

        /// <summary>Gives PackageInfoTemplate this view as the root object its bindings and resources are found from.</summary>
        private sealed class ViewRootProvider : IServiceProvider, IRootObjectProvider
        {
            public ViewRootProvider(object root) => RootObject = root;

            public object RootObject { get; }

            public object IntermediateRootObject => RootObject;

            public object GetService(Type serviceType) => serviceType == typeof(IRootObjectProvider) ? this : null;
        }

        private static DataGrid CreateDataGrid(string itemsPath, string selectedItemPath)
        {
            var dataGrid = new DataGrid { AutoGenerateColumns = true, IsReadOnly = true, GridLinesVisibility = DataGridGridLinesVisibility.All };
            dataGrid.Bind(DataGrid.ItemsSourceProperty, new Binding(itemsPath));
            if (selectedItemPath != null)
            {
                dataGrid.Bind(DataGrid.SelectedItemProperty, new Binding(selectedItemPath, BindingMode.TwoWay));
            }
            return dataGrid;
        }

        private static Button CreateToolButton(string commandPath, string text, DataGrid parameterSource = null)
        {
            var button = new Button { Content = text, Margin = new Thickness(2) };
            button.Classes.Add("toolbarButton");
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            if (parameterSource != null)
            {
                button.Bind(Button.CommandParameterProperty, parameterSource.GetObservable(DataGrid.SelectedItemProperty).ToBinding());
            }
            return button;
        }

        private static Grid CreateToolGrid(Control body, params Button[] buttons)
        {
            var bar = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var button in buttons)
            {
                bar.Children.Add(button);
            }
            var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
            root.Children.Add(bar);
            Grid.SetRow(body, 1);
            root.Children.Add(body);
            return root;
        }
    }
}
