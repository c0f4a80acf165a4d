using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.CsvXmlValidationDlg;
using XbrlConverter.App.UIDialogs.OpenModeChoiceDlg;
using XbrlConverter.App.UIDialogs.PackagePeriodDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Panels
{
    /// <summary>
    /// The side panels not covered elsewhere: concept documentation, earlier periods, stopping a
    /// long operation and the xBRL-CSV check run from the program.
    /// </summary>
    public class PanelsTests : ProgramTestBase
    {
        /// <summary>An earlier-period report: the test report with the assets changed.</summary>
        private string EarlierReport()
        {
            string earlier = Path.Combine(folder, "earlier.xbrl");
            File.WriteAllText(earlier, File.ReadAllText(TestData.Path("report.xbrl")).Replace(">1000000<", ">900000<"));
            return earlier;
        }

        [AvaloniaFact]
        public async Task SelectedCellShowsTheDocumentationOfItsConceptAxisAndMember()
        {
            await OpenReport();
            main.SelectedTable = main.Tables.Single();
            await Until(() => main.View?.SelectMany(r => r.Values).OfType<TableCellValue>().Any(c => c.Value == "250000") == true);
            var amount = main.View.SelectMany(r => r.Values).OfType<TableCellValue>().First(c => c.Value == "250000");

            main.UserEditMode = UserEditModeEnum.Table;
            main.SelectedTableValues.Clear();
            main.SelectedTableValues.Add(amount);

            Assert.Contains("Сумма основного долга по кредиту", main.DocControlVM.Docs);
            main.DocControlVM.AxisDocs = true;
            Assert.Equal(new[] { "Подразделение, выдавшее кредит" }, main.DocControlVM.Docs);
            main.DocControlVM.MemberDocs = true;
            Assert.Equal(new[] { "Головной офис и филиалы вместе" }, main.DocControlVM.Docs);
        }

        [AvaloniaFact]
        public async Task EarlierPeriodIsAddedToThePackageAndADuplicateRefused()
        {
            await CreatePackage("Периоды");
            string earlier = EarlierReport();
            dialogs.Answers.Enqueue(earlier);
            dialogs.OnDialog = async vm =>
            {
                var period = (PackagePeriodContolViewModel)vm;
                period.Name = "2024";
                period.StartDate = new DateTime(2024, 1, 1);
                period.EndDate = new DateTime(2024, 12, 31);
                await period.SelectFileXbrl.ExecuteAsync(null);
                await period.AddPeriodToPackageCommand.ExecuteAsync(null);
            };
            await main.PackagePeriodsControlVM.AddPeriodToPackageCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            var added = Assert.Single(main.PackagePeriodsControlVM.ContextPeriods, p => p.Name == "2024");
            Assert.Equal(earlier, added.XbrlFileName);
            Assert.Equal(new DateTime(2024, 12, 31), added.EndDate);

            dialogs.Answers.Enqueue(earlier);
            await main.PackagePeriodsControlVM.AddPeriodToPackageCommand.ExecuteAsync(null);
            Assert.Equal(new[] { "Период с таким именем уже существует." }, dialogs.Errors);
            Assert.Single(data.Package.ContextPeriods, p => p.Name == "2024");

            dialogs.Errors.Clear();
            await main.SavePackageCommand.ExecuteAsync(null);
            Ioc.Default.GetService<IPackageService>().ClosePackage();
            await Open(false, Path.Combine(folder, "Периоды.pkgx"));
            Assert.Empty(dialogs.Errors);
            Assert.Equal(earlier, data.Package.ContextPeriods.Single(p => p.Name == "2024").XbrlFileName);
        }

        [AvaloniaFact]
        public async Task StopDuringThePeriodComparisonCancelsIt()
        {
            await OpenReport();
            data.Package.ContextPeriods.Add(new ContextPeriod(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)) { Name = "2025", XbrlFileName = EarlierReport() });
            main.PeriodCompareLogControlVM.PeriodCompareTable = null;
            dialogs.Answers.Enqueue(true);
            // The user presses Stop on the busy overlay once the comparison has begun.
            PropertyChangedEventHandler stop = null;
            stop = (_, e) =>
            {
                if (e.PropertyName == nameof(main.BusyContent) && main.BusyContent.StartsWith("Сравнение с предыдущим отчётом"))
                {
                    main.PropertyChanged -= stop;
                    main.StopOperationCommand.Execute(null);
                }
            };
            main.PropertyChanged += stop;

            await main.ValidatePrevPeriodInstanceCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Answers);
            Assert.Empty(dialogs.Errors);
            Assert.Null(main.PeriodCompareLogControlVM.PeriodCompareTable);
            Assert.False(main.IsBusy);
        }

        [AvaloniaFact]
        public async Task ComparisonWithoutDifferencesNamesThePeriodWhoseFileDidNotOpen()
        {
            await OpenReport();
            data.Package.ContextPeriods.Add(new ContextPeriod(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)) { Name = "2025", XbrlFileName = TestData.Path("report.xbrl") });
            data.Package.ContextPeriods.Add(new ContextPeriod(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)) { Name = "2024", XbrlFileName = Path.Combine(folder, "absent.xbrl") });

            await main.ValidatePrevPeriodInstanceCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            Assert.Contains("2024", Assert.Single(dialogs.Informations));
        }

        [AvaloniaFact]
        public async Task XbrlCsvCheckFromTheProgramLogsTheFaultOfAPackage()
        {
            // The checker listens on the port of the setting; a free one is taken before the program first starts it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Ioc.Default.GetService<IConfigurationService>().SetConfigurationValue("XbrlCsvValidatorPort", ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            var build = Process.Start("bash", new[] { TestData.Path("..", "..", "stubs", "xbrlcsvconverter", "build.sh"), AppContext.BaseDirectory });
            build.WaitForExit();
            Assert.Equal(0, build.ExitCode);
            const string metadata = @"{""documentInfo"": {""documentType"": ""https://xbrl.org/2021/xbrl-csv""},
                ""tableTemplates"": {""facts"": {""columns"": {""period"": {}, ""assets"": {""dimensions"": {""concept"": ""ex:Assets""}}}}},
                ""tables"": {""facts"": {""template"": ""facts"", ""url"": ""facts.csv""}}}";

            try
            {
                await Check(CsvPackage("broken.zip", metadata, "period,assets\n2025-12-31\n"));
                Assert.Empty(dialogs.Errors);
                var error = Assert.Single(main.XbrlCsvLog, r => !r.TechMessage);
                Assert.Equal(("facts", 2L), (error.Table, error.Row.Value));
                string export = Path.Combine(folder, "xbrlcsv.xlsx");
                Assert.True(main.ExcelXbrlCsvCheckCommand.CanExecute(null));
                dialogs.Answers.Enqueue(export);
                main.ExcelXbrlCsvCheckCommand.Execute(null);
                await Until(() => !main.IsBusy && File.Exists(export));
                Assert.Equal(main.XbrlCsvLog.Count, Rows(export).Length - 1);
            }
            finally
            {
                main.Validator.KillValidationProcess();
            }
        }

        private async Task Check(string package)
        {
            string schema = Path.Combine(folder, "schema.json");
            File.WriteAllText(schema, "{\"$schema\": \"http://json-schema.org/draft-07/schema#\", \"type\": \"object\"}");
            dialogs.Answers.Enqueue(package);
            dialogs.Answers.Enqueue(schema);
            dialogs.Answers.Enqueue(TestData.Path("taxonomy.zip"));
            dialogs.OnDialog = async vm =>
            {
                var check = (CsvXmlValidationDlgViewModel)vm;
                await check.SelectPackageFileCommand.ExecuteAsync(null);
                await check.SelectSchemaFileCommand.ExecuteAsync(null);
                await check.SelectTaxonomyFileCommand.ExecuteAsync(null);
                await check.OKCommand.ExecuteAsync(null);
            };
            await main.ValidateXbrlCsvCommand.ExecuteAsync(null);
            await dialogs.LastDialog;
            await Until(() => !main.IsValidationRunning);
        }

        private string CsvPackage(string name, string metadata, string csv)
        {
            string package = Path.Combine(folder, name);
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("rep/reports/report.json").Open()))
                    writer.Write(metadata);
                using (var writer = new StreamWriter(zip.CreateEntry("rep/reports/facts.csv").Open()))
                    writer.Write(csv);
            }
            return package;
        }

        /// <summary>The first sheet's rows, each as its cells' text joined by '|'.</summary>
        internal static string[] Rows(string xlsx)
        {
            using var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(xlsx);
            var sheet = workbook.GetSheetAt(0);
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(i => string.Join("|", sheet.GetRow(i)?.Cells.Select(c => c.ToString()) ?? new string[0])).ToArray();
        }
    }
}
