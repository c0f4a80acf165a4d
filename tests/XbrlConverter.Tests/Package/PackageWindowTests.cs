using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Avalonia.Controls;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.Views;
using Xunit;

namespace XbrlConverter.Tests.Package
{
    /// <summary>
    /// The package jobs in the program's windows (headless, laid out and rendered): the main window (its
    /// table and tree search) and the create dialog's view.
    /// </summary>
    public class PackageWindowTests : ProgramTestBase
    {
        [AvaloniaFact]
        public async Task PackageCreatedInTheMainWindowShowsItsTable()
        {
            var window = new MainWindow { DataContext = main };
            window.Show();

            // Файл → Создать, answered in the create dialog's view: the version listed by its name, last
            // year's report (the year rebuilds the shown entry-point tree), the tree expanded to the period.
            dialogs.OnDialog = async vm =>
            {
                var edit = (PackageEditControlViewModel)vm;
                var dialog = new PackageEditControl { DataContext = edit };
                dialog.Show();
                Render(dialog);
                var version = dialog.GetVisualDescendants().OfType<ComboBox>().Single();
                Assert.Contains(version.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == edit.CurrentTaxonomInfo.MetaInfVer);
                dialog.GetVisualDescendants().OfType<NumericUpDown>().Single().Value = DateTime.Now.Year - 1;
                var boxes = dialog.GetVisualDescendants().OfType<TextBox>().ToList();
                boxes.OfType<MaskedTextBox>().Single().Text = "1027700000008";
                boxes.Single(b => b.Watermark == "Введите название").Text = "Окно";
                boxes.Single(b => b.Watermark == "Выберите директорию").Text = folder;
                Render(dialog);
                var item = (TreeViewItem)dialog.GetVisualDescendants().OfType<TreeView>().Single().ContainerFromIndex(0);
                for (int level = 0; level < 3; level++)
                {
                    item.IsExpanded = true;
                    Render(dialog);
                    item = (TreeViewItem)item.ContainerFromIndex(0);
                    Assert.NotNull(item);
                }
                item.IsSelected = true;
                Render(dialog);
                var save = dialog.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Сохранить");
                Assert.True(save.IsEffectivelyEnabled);
                save.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                await edit.ApplyPackageNameCommand.ExecutionTask;
                dialog.Close();
            };
            await main.CreatePackageCommand.ExecuteAsync(null);
            await dialogs.LastDialog;
            Assert.Empty(dialogs.Errors);
            Assert.Equal("Окно", data.Package.Name);
            await ShowTable(window);
            window.Close();
        }

        [AvaloniaFact]
        public async Task TreeSearchHitUnderACounterpartyOpensBothLevelsAndShowsItsRowAfterAHandCollapseAndTheSetForTheRole()
        {
            var window = new MainWindow { DataContext = main };
            window.Show();
            await OpenReport();
            var dock = window.GetLogicalDescendants().OfType<DockControl>().Single();
            dock.Factory.SetActiveDockable(dock.Factory.FindDockable(dock.Layout, d => d.Id == "TreeDocument"));
            main.SelectedTreeRole = main.TreeRoles.Single(r => r.Label == "Кредиты");
            await Until(() => main.TreeItems != null && !main.IsBusy);
            Render(window);
            // Each member branch expanded and collapsed by hand first: the collapse re-creates its children.
            var grid = window.GetVisualDescendants().OfType<TreeDataGrid>().Single(g => g.Name == "treeDataGrid");
            foreach (var branch in grid.Rows.OfType<IExpander>().ToList())
            {
                branch.IsExpanded = true;
                Render(window);
                branch.IsExpanded = false;
                Render(window);
            }
            var search = main.TreeSearchControlVM;
            search.SearchString = "Валюта";
            // Then after the set for the role, of the unit and then of the decimals: each reloads the cube's branches.
            foreach (var set in new[] { null, main.TreeSaveUnitCommand, main.TreeSaveDecimalCommand })
            {
                if (set != null)
                {
                    main.TreeSelectedUnit = data.Package.AllUnits.Single(u => u.Id == "USD");
                    main.TreeDecimals = 2;
                    dialogs.Answers.Enqueue(true); // для всех ... значений текущей роли?
                    await set.ExecuteAsync(null);
                }
                await search.FindCommand.ExecuteAsync(null);
                Assert.Equal(6, search.Results.Count);

                // Each hit clicked in turn: member branch → counterparty → «Валюта кредита».
                foreach (var hit in search.Results)
                {
                    search.Result = hit;
                    Render(window);
                    Assert.NotNull(grid.TryGetRow(grid.Rows.ToList().FindIndex(r => r.Model == hit.Item)));
                }
            }
            window.Close();
        }

        /// <summary>The report selector «Выберите отчет» set to the package's one table, laid out.</summary>
        private async Task ShowTable(MainWindow window)
        {
            await Until(() => main.Tables?.Count > 0);
            main.SelectedTable = main.Tables.Single();
            await Until(() => main.View != null);
            Render(window);
        }

        private static void Render(Window window)
        {
            Dispatcher.UIThread.RunJobs();
            window.UpdateLayout();
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Dispatcher.UIThread.RunJobs();
        }
    }
}
