using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Avalonia.Controls;
using XbrlConverter.App;
using XbrlConverter.App.Helpers;
using XbrlConverter.App.UIDialogs;
using XbrlConverter.App.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(XbrlConverter.Tests.App.AppTestHost))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace XbrlConverter.Tests.App
{
    /// <summary>
    /// The program started headless: App with the services of Program.ConfigureServices (AppTestHost).
    /// </summary>
    public class MainWindowTests
    {
        [AvaloniaFact]
        public void StartOpensMainWindowWithRibbonAndDockPanels()
        {
            var window = OpenMainWindow();

            var ribbon = window.GetLogicalDescendants().OfType<TabControl>().Single(t => t.Classes.Contains("ribbonTab"));
            Assert.Equal(new[] { "Файл", "XBRL-CSV", "Настройки" }, ribbon.Items.Cast<TabItem>().Select(t => (string)t.Header));
            var dock = window.GetLogicalDescendants().OfType<DockControl>().Single();
            Assert.Equal("Таблица", dock.Factory.FindDockable(dock.Layout, d => d.Id == "TableDocument").Title);
            Assert.NotNull(dock.Factory.FindDockable(dock.Layout, d => d.Id == "AssertionLogTool"));
        }

        [AvaloniaFact]
        public void SearchPanelOfTheActiveDocumentIsBoundToItsSearchViewModel()
        {
            var window = OpenMainWindow();
            var dock = window.GetLogicalDescendants().OfType<DockControl>().Single();
            object ShownSearchModelWith(string id)
            {
                dock.Factory.SetActiveDockable(dock.Factory.FindDockable(dock.Layout, d => d.Id == "SearchTool"));
                dock.Factory.SetActiveDockable(dock.Factory.FindDockable(dock.Layout, d => d.Id == id));
                Dispatcher.UIThread.RunJobs();
                return window.GetVisualDescendants().OfType<SearchControl>().Single(c => c.IsVisible).DataContext;
            }

            Assert.Same(XbrlConverter.App.App.MainViewModel.TableSearchControlVM, ShownSearchModelWith("TableDocument"));
            Assert.Same(XbrlConverter.App.App.MainViewModel.TreeSearchControlVM, ShownSearchModelWith("TreeDocument"));
        }

        [AvaloniaFact]
        public void PeriodCompareLogKeepsItsColumnsWhenItsTabIsShownAgain()
        {
            var window = OpenMainWindow();
            var dock = window.GetLogicalDescendants().OfType<DockControl>().Single();
            void Show(string id)
            {
                dock.Factory.SetActiveDockable(dock.Factory.FindDockable(dock.Layout, d => d.Id == id));
                Dispatcher.UIThread.RunJobs();
            }
            var log = XbrlConverter.App.App.MainViewModel.PeriodCompareLogControlVM;
            log.PeriodCompareTable = new() { new() { "1000000" } };
            log.PeriodCompareTableColumns = new(new[] { new DataGridTextColumn { Header = "Значение", Binding = new Binding("[0]") } });
            Show("PeriodsCompareLogTool");

            Show("PackagePropertyTool");
            Show("PeriodsCompareLogTool");

            var grid = window.GetVisualDescendants().OfType<DataGrid>().Single(g => g.Name == "PeriodCompareGridView");
            Assert.Equal(new object[] { "Значение" }, grid.Columns.Select(c => c.Header));
        }

        [AvaloniaFact]
        public void ExitWithNoPackageClosesWindowAfterConfirmation()
        {
            var window = OpenMainWindow();
            Assert.Null(XbrlConverter.App.App.MainViewModel.Package);

            XbrlConverter.App.App.MainViewModel.ExitCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();
            var question = Lifetime.Windows.Last(w => w is not MainWindow);
            question.GetLogicalDescendants().OfType<Button>().First(b => (string)b.Content == "Да").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();

            Assert.False(window.IsVisible);
        }

        [Fact]
        public void QueuedCopyOntoAnExistingFileFailsToTheCaller()
        {
            string folder = Directory.CreateTempSubdirectory("copy").FullName;
            string source = Path.Combine(folder, "report.xml");
            File.WriteAllText(source, "new");
            string target = FileOperations.CopyFile(new FileInfo(source), Directory.CreateDirectory(Path.Combine(folder, "to")).FullName);
            File.WriteAllText(target, "old");

            Assert.Throws<IOException>(FileOperations.CopyDeleteFileNatural);
            FileOperations.CopyDeleteFileNatural(); // the failed copy is not queued any more
        }

        private static ClassicDesktopStyleApplicationLifetime Lifetime => (ClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime;

        /// <summary>The main window App opened (opened again the way App does once a test has closed it).</summary>
        private static Window OpenMainWindow()
        {
            Dispatcher.UIThread.RunJobs();
            if (!Lifetime.Windows.OfType<MainWindow>().Any())
            {
                XbrlConverter.App.App.DialogService.Show(null, XbrlConverter.App.App.MainViewModel);
                Dispatcher.UIThread.RunJobs();
            }
            return Lifetime.Windows.OfType<MainWindow>().Single();
        }
    }

    /// <summary>
    /// Builds the program as Program.Main does (services first, then App) on the headless platform, with a
    /// desktop lifetime for the windows (the dialogs find their owner window through it). App starts once
    /// per process, as in the program, so the test assembly names it with
    /// [assembly: AvaloniaTestApplication(typeof(AppTestHost))] and [assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)].
    /// The user settings (in a folder of the tests) allow a second instance, so that a program running on the
    /// machine does not stop the tests. The test taxonomy is installed, so the window does not ask at start to load one.
    /// </summary>
    public static class AppTestHost
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            string config = Path.Combine(Path.GetTempPath(), "app-tests-config");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Directory.CreateDirectory(Path.Combine(config, "ConverterXbrl"));
            File.WriteAllText(Path.Combine(config, "ConverterXbrl", "appsettings.json"), "{ \"ManyInstancesAllowed\": true }");
            TestData.InstallTaxonomy();
            Program.ConfigureServices();
            // The headless platform starts App without a lifetime; the program's dialogs find their owner
            // window through the desktop lifetime's window list, so the tests give App one.
            var builder = AppBuilder.Configure<XbrlConverter.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
            typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(builder, new ClassicDesktopStyleApplicationLifetime());
            return builder;
        }
    }
}
