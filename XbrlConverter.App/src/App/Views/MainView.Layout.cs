using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Recycling;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using DialogHostAvalonia;
using Dock.Avalonia.Controls;
using Dock.Model.Avalonia;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Avalonia.Core;
using Dock.Settings;
using XbrlConverter.App.Behaviors;

namespace XbrlConverter.App.Views
{
    using Grid = Avalonia.Controls.Grid;
    public partial class MainView : UserControl
    {
        private void BuildLayout()
        {
            var nameScope = new NameScope();
            Name = "MainViewControl";
            nameScope.Register("MainViewControl", this);

            Styles.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("comboBoxLike"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                    {
                        Content = new Func<IServiceProvider, object>(BuildComboBoxLikeTemplate)
                    })
                }
            });

            ((ResourceDictionary)Resources).AddDeferred("DaraGridTableCellValue", BuildTableCellValueResource);
            ((ResourceDictionary)Resources).AddDeferred("ListItemFootNotes", BuildFootNotesResource);

            var behaviors = Interaction.GetBehaviors(this);
            behaviors.Add(CreateCommandTrigger("KeyDown", "PreviewKeyDown_Window"));
            behaviors.Add(CreateCommandTrigger("Loaded", "Loaded_Window"));

            var dialogHost = new DialogHost
            {
                CloseOnClickAway = false,
                DisableOpeningAnimation = true
            };
            dialogHost.Bind(DialogHost.IsOpenProperty, new Binding("IsBusy"));
            Content = dialogHost;

            var busyGrid = new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
            };
            var busyIndicator = new BusyIndicator();
            busyGrid.Children.Add(busyIndicator);
            Grid.SetRow(busyIndicator, 0);
            busyIndicator.Bind(IsVisibleProperty, new Binding("!IsOperationProgressEnabled"));
            var busyIndicatorProgress = new BusyIndicatorProgress();
            busyGrid.Children.Add(busyIndicatorProgress);
            Grid.SetRow(busyIndicatorProgress, 1);
            busyIndicatorProgress.Bind(IsVisibleProperty, new Binding("IsOperationProgressEnabled"));
            dialogHost.DialogContent = busyGrid;

            var mainGrid = new Grid
            {
                RowDefinitions = new RowDefinitions { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
            };
            dialogHost.Content = mainGrid;

            var ribbon = new TabControl();
            mainGrid.Children.Add(ribbon);
            Grid.SetColumn(ribbon, 0);
            Grid.SetRow(ribbon, 0);
            ribbon.Classes.Add("ribbonTab");
            ribbon.Margin = new Thickness(0, 0, 0, 2);

            ribbon.Items.Add(CreateRibbonTab("Файл",
                CreateRibbonButton("CreatePackageCommand", "Создать", "PageAddGeometry"),
                CreateRibbonButton("OpenPackageCommand", "Открыть", "Open2Geometry"),
                CreateRibbonButton("EditPackageCommand", "Изменить", "DocumentEditGeometry"),
                CreateRibbonButton("SavePackageCommand", "Сохранить", "Save1Geometry"),
                CreateRibbonButton("ClosePackageCommand", "Закрыть", "PageDeleteGeometry"),
                CreateRibbonButton("LoadReportDataCommand", "Загрузить", "DocumentDownload1Geometry", wrap: true),
                CreateRibbonButton("ValidateInstanceCommand", "Проверить", "DocumentCheckGeometry", wrap: true),
                CreateRibbonButton("ValidatePrevPeriodInstanceCommand", "Сравнить", "DocumentSettingsGeometry", wrap: true, toolTip: "Сравнить с предыдущим периодом"),
                CreateRibbonButton("СreateReportingPackegeCommand", "Сформировать", "Documents1Geometry", wrap: true, centered: true),
                CreateRibbonButton("TreeTaxonomyExportToExcelCommand", "Выгрузить", "MicrosoftExcelGeometry", wrap: true, textTopMargin: 0),
                CreateRibbonButton("HelpCommand", "Справка", "HelpGeometry", wrap: true),
                CreateRibbonButton("HelpProgramCommand", "О программе", "Information1Geometry", wrap: true),
                CreateRibbonButton("ExitCommand", "Выход", "OutGeometry", wrap: true)));

            ribbon.Items.Add(CreateRibbonTab("XBRL-CSV",
                CreateRibbonButton("ValidateXbrlCsvCommand", "Проверить XBRL-CSV", "DocumentCheckGeometry"),
                CreateRibbonButton("StopXbrlCsvCheckCommand", "Остановить проверку", "StopGeometry"),
                CreateRibbonButton("ExcelXbrlCsvCheckCommand", "Выгрузить журнал проверки", "MicrosoftExcelGeometry")));

            ribbon.Items.Add(CreateRibbonTab("Настройки",
                CreateRibbonButton("EditOpenDimensionsCommand", "Открытые оси", "ChartAxesGeometry", wrap: true),
                CreateRibbonButton("SetDecimalsForReportCommand", "Единицы и разрядность", "MeasurementsGeometry", wrap: true, centered: true),
                CreateRibbonButton("EditPeriodDataCommand", "Параметры таксономии", "DateGeometry", wrap: true),
                CreateRibbonButton("SetFilterFromFactDataCommand", "Фильтр по данным", "FilterAddGeometry", wrap: true),
                CreateRibbonButton("SetSettingsCommand", "Параметры", "SettingsGeometry", wrap: true),
                CreateRibbonButton("UpdateProgramCommand", "Обновление программы", "RefreshGeometry", wrap: true),
                CreateRibbonButton("TaxonomyDataCommand", "Таксономия", "FolderAddGeometry", wrap: true),
                CreateRibbonButton("AppLogExcelXbrlCsvCheckCommand", "Открыть журнал", "Open2Geometry")));

            var dockControl = new DockControl();
            mainGrid.Children.Add(dockControl);
            dockControl.Name = "Dock";
            nameScope.Register("Dock", dockControl);
            Grid.SetRow(dockControl, 1);
            dockControl.InitializeLayout = true;
            dockControl.InitializeFactory = false;
            dockControl.Bind(DataContextProperty, new Binding("$parent.DataContext"));
            dockControl.Bind(DockSelectBehavior.FocusedTabProperty, new Binding("FocusedTab"));
            DockProperties.SetIsDropEnabled(dockControl, false);
            DockProperties.SetIsDragEnabled(dockControl, false);
            ControlRecyclingDataTemplate.SetControlRecycling(dockControl, FindStaticResource("ControlRecyclingKey") as ControlRecycling);
            dockControl.Factory = new Factory();

            var rootDock = Register(nameScope, new RootDock { Id = "Root", IsCollapsable = false }, "Root");
            rootDock.Bind(DockBase.DefaultDockableProperty, new Binding("#MainLayout"));

            var mainLayout = Register(nameScope, new ProportionalDock
            {
                Id = "MainLayout",
                Orientation = global::Dock.Model.Core.Orientation.Horizontal
            }, "MainLayout");

            var topPane = Register(nameScope, new ProportionalDock
            {
                Id = "TopPane",
                Orientation = global::Dock.Model.Core.Orientation.Vertical
            }, "TopPane");

            var rightPane = Register(nameScope, new ProportionalDock
            {
                Id = "RightPane",
                Orientation = global::Dock.Model.Core.Orientation.Horizontal
            }, "RightPane");

            var documentsPane = Register(nameScope, new DocumentDock
            {
                Id = "DocumentsPane",
                CanCreateDocument = false
            }, "DocumentsPane");
            documentsPane.Bind(DockBase.ActiveDockableProperty, new Binding("ActiveDockable") { Mode = BindingMode.TwoWay });
            documentsPane.Bind(DataContextProperty, new Binding("#MainViewControl.DataContext") { NameScope = new WeakReference<INameScope>(nameScope) });

            var tableDocument = Register(nameScope, new Document
            {
                Id = "TableDocument",
                Title = "Таблица",
                CanClose = false,
                CanFloat = false,
                Content = new Func<IServiceProvider, object>(BuildTableDocumentContent)
            }, "TableDocument");
            documentsPane.VisibleDockables.Add(tableDocument);

            var treeDocument = Register(nameScope, new Document
            {
                Id = "TreeDocument",
                Title = "Дерево",
                CanClose = false,
                CanFloat = false
            }, "TreeDocument");
            treeDocument.Bind(DataContextProperty, new Binding("#MainViewControl.DataContext"));
            treeDocument.Content = new Func<IServiceProvider, object>(BuildTreeDocumentContent);
            documentsPane.VisibleDockables.Add(treeDocument);

            rightPane.VisibleDockables.Add(documentsPane);
            rightPane.VisibleDockables.Add(Register(nameScope, new ProportionalDockSplitter { Id = "RightSplitter" }, "RightSplitter"));

            var rightToolsPane = Register(nameScope, new ToolDock
            {
                Id = "RightToolsPane",
                Proportion = 0.3,
                Alignment = global::Dock.Model.Core.Alignment.Bottom
            }, "RightToolsPane");
            rightToolsPane.VisibleDockables.Add(CreateTool(nameScope, "FilterTool", "Фильтр", BuildFilterToolContent));
            rightToolsPane.VisibleDockables.Add(CreateTool(nameScope, "DocumentationTool", "Документация", BuildDocumentationToolContent));
            rightToolsPane.VisibleDockables.Add(CreateTool(nameScope, "CommentTool", "Комментарии", BuildCommentToolContent));
            rightToolsPane.VisibleDockables.Add(CreateTool(nameScope, "SearchTool", "Поиск", BuildSearchToolContent));
            rightPane.VisibleDockables.Add(rightToolsPane);

            topPane.VisibleDockables.Add(rightPane);
            topPane.VisibleDockables.Add(Register(nameScope, new ProportionalDockSplitter { Id = "BottomSplitter" }, "BottomSplitter"));

            var bottomToolsPane = Register(nameScope, new ToolDock
            {
                Id = "BottomToolsPane",
                Proportion = 0.25,
                Alignment = global::Dock.Model.Core.Alignment.Left
            }, "BottomToolsPane");
            var packagePropertyTool = CreateTool(nameScope, "PackagePropertyTool", "Свойства пакета", BuildPackagePropertyToolContent);
            bottomToolsPane.ActiveDockable = packagePropertyTool;
            bottomToolsPane.VisibleDockables.Add(packagePropertyTool);
            bottomToolsPane.VisibleDockables.Add(CreateTool(nameScope, "PrevPeriodsTool", "Предыдущие периоды", BuildPrevPeriodsToolContent));
            bottomToolsPane.VisibleDockables.Add(CreateTool(nameScope, "AttachedFilesTool", "Прикрепленные файлы", BuildAttachedFilesToolContent));
            bottomToolsPane.VisibleDockables.Add(CreateTool(nameScope, "LoadLogTool", "Журнал загрузки", BuildLoadLogToolContent));
            bottomToolsPane.VisibleDockables.Add(CreateTool(nameScope, "AssertionLogTool", "Журнал проверки", BuildAssertionLogToolContent));
            bottomToolsPane.VisibleDockables.Add(CreateTool(nameScope, "PeriodsCompareLogTool", "Журнал сравнения предыдущих периодов", BuildPeriodsCompareLogToolContent));
            bottomToolsPane.VisibleDockables.Add(CreateTool(nameScope, "ValidationXbrlCsvLogTool", "Журнал проверки XBRL-CSV", BuildValidationXbrlCsvLogToolContent));
            topPane.VisibleDockables.Add(bottomToolsPane);

            mainLayout.VisibleDockables.Add(topPane);
            rootDock.VisibleDockables.Add(mainLayout);
            dockControl.Layout = rootDock;

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private static EventTriggerBehavior CreateCommandTrigger(string eventName, string commandPath)
        {
            var trigger = new EventTriggerBehavior { EventName = eventName };
            var action = new InvokeCommandAction();
            action.Bind(InvokeCommandAction.CommandProperty, new Binding(commandPath));
            action.PassEventArgsToCommand = true;
            trigger.Actions.Add(action);
            return trigger;
        }

        private static TabItem CreateRibbonTab(string header, params Control[] buttons)
        {
            var tabItem = new TabItem { Header = header };
            tabItem.Classes.Add("ribbonTabItem");

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Classes.Add("ribbonPanel");
            foreach (var button in buttons)
            {
                panel.Children.Add(button);
            }

            tabItem.Content = panel;
            return tabItem;
        }

        private Button CreateRibbonButton(string commandPath, string text, string geometryKey,
            bool wrap = false, bool centered = false, double textTopMargin = 5, string? toolTip = null)
        {
            var button = new Button();
            button.Classes.Add("ribbonButton");
            button.Bind(Button.CommandProperty, new Binding(commandPath));

            var grid = new Grid
            {
                RowDefinitions = { new RowDefinition(), new RowDefinition(GridLength.Auto) }
            };

            var textBlock = new TextBlock();
            grid.Children.Add(textBlock);
            textBlock.Classes.Add("ribbonButtonTextBlock");
            Grid.SetRow(textBlock, 1);
            textBlock.Margin = new Thickness(0, textTopMargin, 0, 0);
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.VerticalAlignment = VerticalAlignment.Top;
            textBlock.Text = text;
            if (toolTip != null)
            {
                ToolTip.SetTip(textBlock, toolTip);
            }
            if (wrap)
            {
                textBlock.TextWrapping = TextWrapping.Wrap;
            }
            if (centered)
            {
                textBlock.TextAlignment = TextAlignment.Center;
            }

            var icon = new PathIcon();
            grid.Children.Add(icon);
            Grid.SetRow(icon, 0);
            icon.Width = 36;
            icon.Height = 36;
            icon.Margin = new Thickness(0);
            icon.Bind(TemplatedControl.ForegroundProperty, new Binding("Foreground") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Button) } });
            icon.Data = FindStaticResource(geometryKey) as Geometry;

            button.Content = grid;
            return button;
        }

        private object? FindStaticResource(object key)
        {
            if (this.TryFindResource(key, out var value))
            {
                return value;
            }
            return Application.Current?.TryFindResource(key, out value) == true ? value : null;
        }

        private static Tool CreateTool(NameScope nameScope, string id, string title, Func<IServiceProvider, object> content)
        {
            return Register(nameScope, new Tool
            {
                Id = id,
                Title = title,
                CanClose = false,
                CanPin = true,
                CanFloat = false,
                Content = content
            }, id);
        }

        private static T Register<T>(NameScope nameScope, T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }
    }
}
