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
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Tables
{
    /// <summary>
    /// The table document's jobs and the panels and dialogs around it, on the test taxonomy's table
    /// (Loans: concepts on x, the open counterparty axis on y, branches on z), run through the main
    /// view model in a new package.
    /// </summary>
    public class TablesTests : ProgramTestBase
    {
        [AvaloniaFact]
        public async Task RowAddedOnTheOpenAxisTakesAValueIntoTheReport()
        {
            await OpenLoansTable("Таблица");
            Assert.Equal(new[] { "Сумма кредита", "Валюта кредита" }, new[] { data.Table.Tab[1, 1].UiValue, data.Table.Tab[2, 1].UiValue });
            Assert.Empty(main.View);

            await AddCounterparty("7701000001");
            var amount = (TableCellValue)main.View.Single().Values[1];
            Edit(amount, "250000");

            Assert.Empty(dialogs.Errors);
            var fact = data.Package.XBRLInstance.Facts.Single();
            Assert.Same(fact, amount.InstanceFact);
            Assert.Equal("250000", fact.Value);
            Assert.Equal("7701000001", fact.Context.Scenario.TypedMembers.Single().Value);
        }

        [AvaloniaFact]
        public async Task ValueTheTypeRefusesLeavesTheFactAsItWas()
        {
            await OpenLoansTable("Таблица");
            await AddCounterparty("7701000001");
            var amount = (TableCellValue)main.View.Single().Values[1];
            Edit(amount, "250000");

            Edit(amount, "абв");

            Assert.True(amount.HasErrors);
            Assert.Equal("250000", data.Package.XBRLInstance.Facts.Single().Value);
        }

        [AvaloniaFact]
        public async Task CommentLinkedToACellIsWrittenWithTheReport()
        {
            await OpenLoansTable("Таблица");
            await AddCounterparty("7701000001");
            var amount = (TableCellValue)main.View.Single().Values[1];
            Edit(amount, "250000");
            Select(amount);

            await main.NewFootNoteCommand.ExecuteAsync(null);
            main.FootNoteText = "Без учета резервов";
            await main.SaveFootNoteCommand.ExecuteAsync(null);
            main.SelectedFootNoteItem = main.ListFootNotes.Single();
            await main.LinkFootNoteCommand.ExecuteAsync(null);

            Assert.True(amount.HasComments);
            string file = Path.Combine(folder, "report.xbrl");
            data.Package.XBRLInstance.ToFile(file);
            var link = XbrlConverter.Instance.Instance.FromFile(file, false).FootNoteLink;
            var loc = link.Locators.Single();
            Assert.Equal(amount.InstanceFact.Id, loc.Id);
            Assert.Equal("Без учета резервов", link.FootNotes.Single(n => n.Label == link.FootNoteArcs.Single(a => a.FromLabel == loc.Label).ToLabel).Value);
        }

        [AvaloniaFact]
        public async Task FilterByACounterpartyHidesTheOtherRows()
        {
            await OpenLoansTable("Таблица");
            await AddCounterparty("7701000001");
            await AddCounterparty("7702000002");

            var counterparty = main.TableFilterControlVM.Dimensions.Single(d => d.Qname.Name == "CounterpartyAxis");
            counterparty.Members.Single(m => m.DisplayName == "7702000002").IsSelected = false;
            await main.TableFilterControlVM.ApplyFilterCommand.ExecuteAsync(null);

            await Until(() => main.View.Count == 1);
            Assert.EndsWith("7701000001", main.View.Single().Values[0].UiValue);
        }

        [AvaloniaFact]
        public async Task SelectedCellTakesTheChosenUnitAndDecimals()
        {
            await OpenLoansTable("Таблица");
            await AddCounterparty("7701000001");
            var amount = (TableCellValue)main.View.Single().Values[1];
            Edit(amount, "250000");
            Select(amount);

            main.TableSelectedUnit = data.Package.AllUnits.Single(u => u.Id == "USD");
            await main.UnitChangedCommand.ExecuteAsync(null);
            main.TableDecimals = 0;
            await main.ChangeDecimalCommand.ExecuteAsync(null);

            var fact = data.Package.XBRLInstance.Facts.Single();
            Assert.Equal("iso4217:USD", fact.Unit.Measure);
            Assert.Equal("0", fact.Decimals);
            string file = Path.Combine(folder, "report.xbrl"); // the report declares the unit (validated read)
            data.Package.XBRLInstance.ToFile(file);
            Assert.Equal("iso4217:USD", XbrlConverter.Instance.Instance.FromFile(file, true).Facts.Single().Unit.Measure);
        }

        [AvaloniaFact]
        public async Task TypedMemberAddedInOpenDimensionsIsKeptInThePackage()
        {
            await OpenLoansTable("Таблица");
            await AddCounterpartyInOpenDimensions("7703000003");

            Assert.Empty(dialogs.Errors);
            Assert.Contains("7703000003", data.Package.OpenedDimensions.Single(d => d.Qname.Name == "CounterpartyAxis").Domains.Select(d => d.DisplayName));
        }

        [AvaloniaFact]
        public async Task CounterpartyRenamedInOpenDimensionsShowsInATableBuiltAfterwards()
        {
            await OpenReport();
            await EditCounterpartyInOpenDimensions("7709000009", dims => dims.ChangeTypedMemberCommand, "7701000001");
            main.SelectedTable = main.Tables.Single();
            await Until(() => main.View?.Count > 0);

            Assert.Empty(dialogs.Errors);
            Assert.EndsWith("7709000009", main.View.Single().Values[0].UiValue);
            Assert.Equal("250000", ((TableCellValue)main.View.Single().Values[1]).InstanceFact?.Value);
        }

        [AvaloniaFact]
        public async Task EditsInOneOpenDimensionsSessionFollowEachOther()
        {
            await OpenReport();
            dialogs.Answers.Enqueue(true); // «Удаляемый домен имеет заполненные показатели, удалить?»
            await InOpenDimensions(async (dims, axis) =>
            {
                dims.SelectedItem = axis.Members.Single(m => m.Label == "7701000001");
                for (int i = 0; i < 4; i++) // renamed twice, then «   » and an existing id with a trailing space
                    await dims.ChangeTypedMemberCommand.ExecuteAsync(null);
                dims.SelectedItem = axis.Members.Single(m => m.Label == "7702000002");
                await dims.ChangeTypedMemberCommand.ExecuteAsync(null);
                await dims.DeleteTypedMemberCommand.ExecuteAsync(null);
            }, "7709000009", "7708000008", "   ", "7702000002 ", "7707000007");

            Assert.Equal(new[] { "Элемент с таким именем уже существует" }, dialogs.Errors);
            Assert.Equal(new[] { "7708000008" }, data.Package.OpenedDimensions.Single(d => d.Qname.Name == "CounterpartyAxis").Domains.Select(d => d.DisplayName));
            var counterparties = data.Package.XBRLInstance.Contexts.SelectMany(c => c.Scenario?.TypedMembers ?? new()).Select(m => m.Value);
            Assert.Equal(new[] { "7708000008" }, counterparties);
            Assert.Contains(data.Package.XBRLInstance.Facts, f => f.Value == "250000" && f.Context.Scenario?.TypedMembers.Single().Value == "7708000008");
            Assert.DoesNotContain(data.Package.XBRLInstance.Facts, f => f.Value == "100000");
        }

        [AvaloniaFact]
        public async Task AttachedFileIsStoredInThePackageWithItsDescription()
        {
            await OpenLoansTable("Таблица");
            string attachment = Path.Combine(folder, "note.txt");
            File.WriteAllText(attachment, "пояснения");
            dialogs.Answers.Enqueue(attachment);
            dialogs.OnDialog = async vm =>
            {
                var file = (XbrlConverter.App.UIDialogs.PackageFileDlg.PackageFileControlViewModel)vm;
                await file.BrowseFileToPackageCommand.ExecuteAsync(null);
                file.EnableDescription = true;
                file.Description = "Пояснительная записка";
                await file.AddFileToPackageCommand.ExecuteAsync(null);
            };
            await main.PackageFilesControlVM.AddFileToPackageCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            Assert.Equal("Пояснительная записка", data.Package.Files.Single(f => f.Name == "note.txt").Description);
            var stored = Ioc.Default.GetService<IPackageService>().GetAttachment("note.txt");
            Assert.Equal("Пояснительная записка", stored.Description);
        }

        [AvaloniaFact]
        public async Task UnitAndDecimalsSetForTheReportAreUsedForNewFacts()
        {
            await OpenLoansTable("Таблица");
            dialogs.OnDialog = async vm =>
            {
                var units = (XbrlConverter.App.UIDialogs.DecimalsUnitsDlg.DecimalsUnitsControlViewModel)vm;
                units.SelectedUnit = units.Units.Single(u => u.Id == "USD");
                units.DecimalsMonetary = 0;
                await units.OKCommand.ExecuteAsync(null);
            };
            await main.SetDecimalsForReportCommand.ExecuteAsync(null);
            await AddCounterparty("7701000001");
            Edit((TableCellValue)main.View.Single().Values[1], "250000");

            Assert.Empty(dialogs.Errors);
            var fact = data.Package.XBRLInstance.Facts.Single();
            Assert.Equal("iso4217:USD", fact.Unit.Measure);
            Assert.Equal("0", fact.Decimals);
        }

        [AvaloniaFact]
        public async Task UnitAndDecimalsSetForTheRoleChangeTheFactsOfItsOpenAxisRows()
        {
            await OpenLoansTable("Таблица");
            await AddCounterparty("7701000001");
            Edit((TableCellValue)main.View.Single().Values[1], "250000");
            main.UserEditMode = UserEditModeEnum.Table;
            dialogs.OnDialog = async vm =>
            {
                var units = (XbrlConverter.App.UIDialogs.DecimalsUnitsDlg.DecimalsUnitsControlViewModel)vm;
                units.AllRolesMode = false;
                units.SelectedRoleMode = true;
                units.SelectedUnit = units.Units.Single(u => u.Id == "USD");
                units.DecimalsMonetary = -3;
                await units.OKCommand.ExecuteAsync(null);
            };
            await main.SetDecimalsForReportCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            var fact = data.Package.XBRLInstance.Facts.Single();
            Assert.Equal(("iso4217:USD", "-3"), (fact.Unit.Measure, fact.Decimals));
        }

        [AvaloniaFact]
        public async Task SavedSettingsAreReadBackByANewStart()
        {
            dialogs.OnDialog = async vm =>
            {
                var settings = (XbrlConverter.App.UIDialogs.SettingsDlg.SettingsControlViewModel)vm;
                settings.IsFormulaEvaluationTimeoutSet = true;
                settings.FormulaEvaluationTimeout = 95;
                settings.NumOfLeafs = 3;
                await settings.OKCommand.ExecuteAsync(null);
            };
            await main.SetSettingsCommand.ExecuteAsync(null);

            var restarted = new ConfigurationService(Ioc.Default.GetService<IPathService>());
            Assert.Equal(95, restarted.GetConfigurationValue<int>("FormulaEvaluationTimeout"));
            Assert.Equal(3, restarted.GetConfigurationValue<int>("NumOfLeafsToBuildBranch"));
        }

        [AvaloniaFact]
        public async Task SearchByEntranceFindsTheHeadersOfTheLoanConcepts()
        {
            await OpenLoansTable("Таблица");
            var search = main.TableSearchControlVM;
            search.SearchString = "кредит";
            await search.FindCommand.ExecuteAsync(null);

            Assert.Equal(new[] { "Валюта кредита", "Кредиты", "Сумма кредита" }, search.Results.Select(r => r.Header.UiValue).Distinct().OrderBy(n => n));
        }

        [AvaloniaFact]
        public async Task NewSearchStartsBeforeItsFirstHit()
        {
            await OpenLoansTable("Таблица");
            var search = main.TableSearchControlVM;
            search.SearchString = "кредит";
            await search.FindCommand.ExecuteAsync(null);
            search.ShowNextDownCommand.Execute(null);

            await search.FindCommand.ExecuteAsync(null);

            Assert.Null(main.SearchId);
            Assert.False(search.ShowNextUpCommand.CanExecute(null));
        }

        /// <summary>
        /// A row of an open axis with two nested rows, each with one of its own, deleted by its id; an id
        /// that no row has deletes nothing.
        /// </summary>
        [AvaloniaFact]
        public void DeletedRowTakesItsNestedRowsOutOfTheTupleIndexes()
        {
            var tuples = new TableTuples();
            TableTuple Add(TupleMember parent, string id)
            {
                var tuple = new TableTuple(parent, new TupleMemberTyped("ex:CounterpartyAxis", id, id));
                tuples.AddTuple(tuple);
                return tuple;
            }
            var row = Add(TupleMember.RootTupleMember, "a");
            Add(Add(row.Member2, "b1").Member2, "c1");
            Add(Add(row.Member2, "b2").Member2, "c2");
            var other = Add(TupleMember.RootTupleMember, "d");

            tuples.DelTuplesById("x");
            tuples.DelTuplesById("a");

            Assert.Same(other, Assert.Single(tuples.GetTuplesList()));
            Assert.Empty(tuples.GetTuplesByMember2Id("a"));
            Assert.Empty(tuples.GetTuplesByMember1Id("b1").Concat(tuples.GetTuplesByMember1Id("b2")));
        }

        private void Select(ITableCell cell)
        {
            main.UserEditMode = UserEditModeEnum.Table;
            main.SelectedTableValues.Clear();
            main.SelectedTableValues.Add(cell);
        }

    }
}
