using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Model.Tree;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Tables
{
    /// <summary>
    /// The tree document, the enumeration combobox, removing an open-axis row and pasting a
    /// spreadsheet range, on the test taxonomy (Loans: branches, the open counterparty axis,
    /// amount and currency), run through the main view model in a new package.
    /// </summary>
    public class TreeAndPasteTests : ProgramTestBase
    {
        [AvaloniaFact]
        public async Task TreeOfTheLoansRoleShowsItsConceptsAndTakesAValue()
        {
            await CreatePackage("Дерево");
            var amount = (TreeCellValue)(await OpenTreeBranch("Головной офис"))[0].Values[0];

            Edit(amount, "250000");

            Assert.Empty(dialogs.Errors);
            var fact = data.Package.XBRLInstance.Facts.Single();
            Assert.Equal("250000", fact.Value);
            Assert.Equal("7701000001", fact.Context.Scenario.TypedMembers.Single().Value);
            Assert.EndsWith("HeadOffice", fact.Context.Scenario.ExplicitMembers.Single().Value.ToString());

            await main.SavePackageCommand.ExecuteAsync(null);
            main.TreeSelectedUnit = data.Package.AllUnits.Single(u => u.Id == "USD");
            dialogs.Answers.Enqueue(true); // для всех монетарных значений текущей роли?
            await main.TreeSaveUnitCommand.ExecuteAsync(null);
            Assert.Equal("iso4217:USD", fact.Unit.Measure);
            Assert.True(main.SavePackageCommand.CanExecute(null)); // the change is saved with the package
        }

        [AvaloniaFact]
        public async Task UnitChosenInTheTreeForOneMonetaryFactIsSetOnIt()
        {
            await CreatePackage("Дерево");
            var amount = (TreeCellValue)(await OpenTreeBranch("Головной офис"))[0].Values[0];
            Edit(amount, "250000");
            await main.SavePackageCommand.ExecuteAsync(null);

            main.SelectedTreeValues.Add(amount);
            main.TreeSelectedUnit = data.Package.AllUnits.Single(u => u.Id == "EUR");

            Assert.Equal("iso4217:EUR", data.Package.XBRLInstance.Facts.Single().Unit.Measure);
            Assert.True(main.SavePackageCommand.CanExecute(null));
        }

        [AvaloniaFact]
        public async Task CurrencyChosenInTheComboboxIsStoredAsTheMemberName()
        {
            await OpenLoansTable("Дерево");
            await AddCounterparty("7701000001");
            var currency = (TableCellValue)main.View.Single().Values[2];
            Assert.True(currency.IsComboBox);

            currency.BeginEdit();
            currency.EnumItem = currency.EnumItems.Single(i => i.Label == "Доллар США");
            currency.EndEdit();

            Assert.Empty(dialogs.Errors);
            Assert.EndsWith("USD", data.Package.XBRLInstance.Facts.Single().Value);
        }

        [AvaloniaFact]
        public async Task RemovedRowTakesItsFactsAway()
        {
            await OpenLoansTable("Дерево");
            await AddCounterparty("7701000001");
            await AddCounterparty("7702000002");
            Edit((TableCellValue)main.View[0].Values[1], "100");
            Edit((TableCellValue)main.View[1].Values[1], "200");

            dialogs.Answers.Enqueue(true);
            var row = main.View.Single(r => r.Values[0].UiValue.EndsWith("7701000001"));
            await ((ITableCellHeader)row.Values[0]).DelAspectValueCommand.ExecuteAsync(null);
            await Until(() => main.View.Count == 1);

            Assert.EndsWith("7702000002", main.View.Single().Values[0].UiValue);
            Assert.Equal("200", data.Package.XBRLInstance.Facts.Single().Value);
        }

        [AvaloniaFact]
        public async Task RangePastedIntoTheTableFillsTheCellsFromTheAnchor()
        {
            await OpenLoansTable("Дерево");
            await AddCounterparty("7701000001");
            await AddCounterparty("7702000002");

            await main.PastClipboardValuesToTable("100\tДоллар США\r\n200\tРоссийский рубль\r\n", main.View[0].Values[1]);

            Assert.Equal(new[] { "100", "200" }, new[] { main.View[0].Values[1].Value, main.View[1].Values[1].Value });
            Assert.EndsWith("RUB", ((TableCellValue)main.View[1].Values[2]).InstanceFact.Value);
            Assert.Equal(4, data.Package.XBRLInstance.Facts.Count);
        }

        [AvaloniaFact]
        public async Task RangePastedIntoTheTreeFillsTheSiblingRows()
        {
            await CreatePackage("Дерево");
            var concepts = await OpenTreeBranch("Филиал 1");

            await main.PastClipboardValuesToTree("300\nДоллар США\n", concepts[0].Values[0], concepts[0]);

            Assert.Equal("300", concepts[0].Values[0].Value);
            Assert.EndsWith("USD", concepts[1].Values[0].Value);
            Assert.Equal(2, data.Package.XBRLInstance.Facts.Count);
        }

        [AvaloniaFact]
        public async Task BranchOfAMemberShowsTheReportsFactOfThatMember()
        {
            await OpenReport();
            main.SelectedTreeRole = main.TreeRoles.Single(r => r.Label == "Кредиты");
            await Until(() => main.TreeItems != null && !main.IsBusy);
            var counterparty = main.TreeItems.Single(i => i.Label == "Филиал 1").Children.Single(c => c.Label == "7702000002");

            Assert.Equal("100000", counterparty.Children.First().Values[0].Value);
        }

        [AvaloniaFact]
        public async Task FilterByDataTakesAReportWithNoBranchInItsContexts()
        {
            string file = Path.Combine(folder, "report.xbrl"); // the loans of Филиал 1 left out: every fact is in the default branch
            File.WriteAllText(file, string.Join("\n", File.ReadLines(TestData.Path("report.xbrl")).Where(l => !l.Contains("contextRef=\"c_branch_typed\""))));
            await Open(true, file);
            main.SelectedTreeRole = main.TreeRoles.Single(r => r.Label == "Кредиты");
            await Until(() => main.TreeItems != null && !main.IsBusy);

            dialogs.Answers.Enqueue(true);
            await main.SetFilterFromFactDataCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
        }

        [AvaloniaFact]
        public async Task NewTreeSearchStartsBeforeItsFirstHit()
        {
            await CreatePackage("Дерево");
            await OpenTreeBranch("Головной офис");
            var search = main.TreeSearchControlVM;
            search.SearchString = "Валюта";
            await search.FindCommand.ExecuteAsync(null);
            search.ShowNextDownCommand.Execute(null);

            await search.FindCommand.ExecuteAsync(null);

            Assert.Null(main.TreeSearchId);
            Assert.False(search.ShowNextUpCommand.CanExecute(null));
        }

        /// <summary>
        /// A counterparty added in the open dimensions dialog, then the Loans role chosen in the
        /// tree: the concept rows under the counterparty of the given branch.
        /// </summary>
        private async Task<TreeItem[]> OpenTreeBranch(string branch)
        {
            await AddCounterpartyInOpenDimensions("7701000001");
            main.SelectedTreeRole = main.TreeRoles.Single(r => r.Label == "Кредиты");
            await Until(() => main.TreeItems != null && !main.IsBusy);
            var concepts = main.TreeItems.Single(i => i.Label == branch).Children.Single().Children.ToArray();
            Assert.Equal(new[] { "Сумма кредита", "Валюта кредита", "Цели финансирования" }, concepts.Select(c => c.Label));
            return concepts;
        }

    }
}
