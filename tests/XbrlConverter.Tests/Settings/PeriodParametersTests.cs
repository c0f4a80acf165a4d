using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.AddReportDataDlg;
using XbrlConverter.App.UIDialogs.EditPeriodsDlg;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.Tests.ImportExport;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Settings
{
    /// <summary>
    /// The period parameters on the test taxonomy (refPeriodStart 2024-12-31 and refPeriodEnd, the
    /// report date 2025-12-31), changed through the main view model in a new package.
    /// </summary>
    public class PeriodParametersTests : ProgramTestBase
    {
        [AvaloniaFact]
        public async Task NewReportDateMovesTheValuesToItsContextsAndTheOldPeriodIsNoPeriodOfTheReopenedPackage()
        {
            await OpenLoansTable("Периоды", 2025);
            await AddCounterparty("7701000001");
            Edit((TableCellValue)main.View.Single().Values[1], "250000");

            var view = main.View;
            await EditParametersWithTheMove(("refPeriodEnd", new DateTime(2026, 12, 31)));
            await Until(() => main.View != view && main.View?.Count == 1 && main.View.Single().Values[1].Value == "250000");

            Assert.Empty(dialogs.Errors);
            Assert.Equal(new DateTime(2026, 12, 31), data.Package.CurrentContextPeriod.EndDate);
            var fact = data.Package.XBRLInstance.Facts.Single();
            Assert.Equal(new DateTime(2026, 12, 31), fact.Context.Period.Instant);
            Assert.Same(fact, ((TableCellValue)main.View.Single().Values[1]).InstanceFact);

            await main.SavePackageCommand.ExecuteAsync(null);
            await Reopen("Периоды");
            Assert.DoesNotContain(new DateTime(2025, 12, 31), data.Package.ContextPeriods.Select(p => p.EndDate));
        }

        [AvaloniaFact]
        public async Task FirstEditOfAPackageOfAnotherYearMovesItsInstantAndDurationValuesIntoItsNewPeriodButNoneOverAValueThere()
        {
            await OpenLoansTable("Другой год", 2026); // the taxonomy's parameters default to 2025
            await AddCounterparty("7701000001");
            Edit((TableCellValue)main.View.Single().Values[1], "250000");
            var instance = data.Package.XBRLInstance;
            var period = data.Package.DefDurationPeriod;
            instance.Namespaces.AddNamespace("ex", "http://www.example.com/xbrl/test");
            var name = instance.AddFact(new XbrlConverter.Instance.Context { Entity = data.Package.DefEntity, Period = period }, "ex:OrganizationName", "", null, null, "ООО «Тест»", "f_name");
            var prior = new XbrlConverter.Instance.Period(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31));
            var date = instance.AddFact(new XbrlConverter.Instance.Context { Entity = data.Package.DefEntity, Period = prior }, "ex:ReportDate", "", null, null, "2026-01-15", "f_date");
            var there = new XbrlConverter.Instance.Period(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
            instance.AddFact(new XbrlConverter.Instance.Context { Entity = data.Package.DefEntity, Period = there }, "ex:ReportDate", "", null, null, "2025-01-15", "f_date_2024");

            var view = main.View;
            await EditYearWithTheMove(2025);
            await Until(() => main.View != view && main.View?.Count == 1);

            Assert.Empty(dialogs.Errors);
            Assert.Equal(new DateTime(2025, 12, 31), instance.Facts.Single(f => f.Context.Period.Instant != DateTime.MinValue).Context.Period.Instant);
            Assert.Equal(prior, name.Context.Period);
            Assert.Equal(prior, date.Context.Period); // skipped: 2024 holds a report date that stays
        }

        [AvaloniaFact]
        public async Task EditToTheNextYearMovesAPriorYearLoadedFirstAYearOnAndOnlyTheNewPriorYearIsListedAfterReopening()
        {
            await CreatePackage("Два года", 2025);
            string file = Path.Combine(folder, "2024.xbrl");
            File.WriteAllText(file, File.ReadAllText(TestData.Path("report.xbrl")).Replace("2025-", "2024-") // 7702000002's amount is refused, its currency left out
                .Replace(">100000<", ">1000x0<").Replace("<ex:LoanCurrency contextRef=\"c_branch_typed\" id=\"f_cur2\">ex:USD</ex:LoanCurrency>", ""));
            await ImportTests.Load(new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = file });
            await ImportTests.Load(new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = TestData.Path("report.xbrl") });
            await main.SavePackageCommand.ExecuteAsync(null);
            await Reopen("Два года");
            static string Key(XbrlConverter.Instance.Fact f, int years) => f.Metric.Name + "=" + f.Value + "@" + (f.Context.Period.Instant != DateTime.MinValue
                ? $"{f.Context.Period.Instant.AddYears(years):d}" : $"{f.Context.Period.StartDate.AddYears(years):d}..{f.Context.Period.EndDate.AddYears(years):d}");
            var expected = data.Package.XBRLInstance.Facts.Select(f => Key(f, 1)).Order().ToList();
            var twoYearsOn = data.Package.XBRLInstance.Facts.Select(f => Key(f, 2)).Order().ToList();
            Assert.Contains("2024-01-01 - 2024-12-31", data.Package.ContextPeriods.Select(p => p.Name));

            await EditYearWithTheMove(2026);
            Assert.Empty(dialogs.Errors);
            await main.SavePackageCommand.ExecuteAsync(null);
            await Reopen("Два года");

            Assert.Equal(expected, data.Package.XBRLInstance.Facts.Select(f => Key(f, 0)).Order());
            Assert.Equal(new[] { "2025-01-01 - 2025-12-31" }, data.Package.ContextPeriods.Select(p => p.Name));

            // «Параметры таксономии» with both dates a year on does the same, before any reopening.
            await EditParametersWithTheMove(("refPeriodStart", new DateTime(2026, 12, 31)), ("refPeriodEnd", new DateTime(2027, 12, 31)));
            Assert.Empty(dialogs.Errors);
            Assert.Equal(twoYearsOn, data.Package.XBRLInstance.Facts.Select(f => Key(f, 0)).Order());
            Assert.Equal(new[] { "2026-01-01 - 2026-12-31" }, data.Package.ContextPeriods.Select(p => p.Name));
        }

        /// <summary>
        /// Файл → Изменить: the package's one report period in the given year, with «Выполнить перенос данных на новые даты».
        /// </summary>
        private async Task EditYearWithTheMove(int year)
        {
            dialogs.OnDialog = async vm =>
            {
                var edit = (PackageEditControlViewModel)vm;
                // The period tree selects the package's period, as the window's tree view does.
                edit.SelectedItem_ReportPeriod = edit.ItemsNFOTypes.Single().ReportTypes.Single().ReportPeriodTypes.Single().ReportPeriodes.Single(p => p.IsSelected);
                edit.Year = year;
                edit.SelectedItem_ReportPeriod = edit.ItemsNFOTypes.Single().ReportTypes.Single().ReportPeriodTypes.Single().ReportPeriodes.Single();
                edit.MoveData = true;
                await edit.ApplyPackageNameCommand.ExecuteAsync(null);
            };
            await main.EditPackageCommand.ExecuteAsync(null);
            await dialogs.LastDialog;
        }

        /// <summary>
        /// Настройки → «Параметры таксономии»: the given date parameters take their new values, with «Выполнить перенос данных на новые даты».
        /// </summary>
        private async Task EditParametersWithTheMove(params (string Name, DateTime Value)[] dates)
        {
            dialogs.OnDialog = async vm =>
            {
                var periods = (EditPeriodsControlDlgViewModel)vm;
                periods.MoveData = true;
                foreach (var (name, value) in dates)
                    ((ParameterDateValue)periods.View.Single(p => p.Name == name)).Value = value;
                await periods.OKCommand.ExecuteAsync(null);
            };
            await main.EditPeriodDataCommand.ExecuteAsync(null);
        }

        private async Task Reopen(string name)
        {
            dialogs.Answers.Enqueue(MessageBoxResult.Yes); // Закрыть пакет?
            await main.ClosePackageCommand.ExecuteAsync(null);
            await Open(false, Path.Combine(folder, name + ".pkgx"));
            Assert.Empty(dialogs.Errors);
        }
    }
}
