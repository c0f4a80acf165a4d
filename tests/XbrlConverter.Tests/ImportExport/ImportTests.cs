using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.AddReportDataDlg;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using XbrlConverter.Tests.Panels;
using Xunit;

namespace XbrlConverter.Tests.ImportExport
{
    /// <summary>
    /// The File tab's import of report data into a new package of the test taxonomy, through the
    /// import dialog's view model.
    /// </summary>
    public class ImportTests : ProgramTestBase
    {
        private const string Ns = "http://www.example.com/xbrl/test";

        /// <summary>
        /// Runs the dialog's OK (which does not wait for the load) and waits for the dialog to close.
        /// </summary>
        internal static async Task Load(AddReportDataControlViewModel dialog)
        {
            dialog.OKCommand.Execute(null);
            for (int i = 0; i < 600 && dialog.DialogResult == null; i++)
                await Task.Delay(100);
        }

        private string WriteCsv(string name, params string[] lines)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllLines(file, lines, System.Text.Encoding.GetEncoding(1251));
            return file;
        }

        private AddReportDataControlViewModel CsvDialog(params string[] valueRows)
        {
            return new AddReportDataControlViewModel(main)
            {
                IsReportDataXBRL = false,
                IsReportDataCSV = true,
                CsvContextsFileName = WriteCsv("contexts.csv", "Context ID,Period,Scheme,Identifier,Segment,Scenario",
                    "c_inst,2025-12-31,http://www.cbr.ru,1027700000001,,",
                    "c_branch,2025-12-31,http://www.cbr.ru,1027700000001,,<xbrldi:explicitMember dimension=\"ex:BranchAxis\">ex:Branch1</xbrldi:explicitMember>"),
                CsvUnitsFileName = WriteCsv("units.csv", "Unit ID,Content", "RUB,iso4217:RUB"),
                CsvValuesFileName = WriteCsv("values.csv", new[] { "Element Label,Element URI,Element Name,Value,Nil,Context,Unit,Tuple,Precision,Decimals,Lang" }.Concat(valueRows).ToArray())
            };
        }

        [AvaloniaFact]
        public async Task XbrlFileFactsAreImported()
        {
            await CreatePackage("ИмпортXbrl");
            var dialog = new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = TestData.Path("report.xbrl") };
            await Load(dialog);

            Assert.Empty(dialogs.Errors);
            Assert.True(dialog.DialogResult);
            var facts = data.Package.XBRLInstance.Facts;
            Assert.Equal(9, facts.Count);
            Assert.Equal("1000000", facts.Single(f => f.Metric.Name.EndsWith("Assets")).Value);
            Assert.Equal("7702000002", facts.Single(f => f.Metric.Name.EndsWith("LoanAmount") && f.Value == "100000").Context.Scenario.TypedMembers.Single().Value);
        }

        [AvaloniaFact]
        public async Task StopDuringTheReadIsShownAsACancel()
        {
            await CreatePackage("Остановка");
            string file = Path.Combine(folder, "large.xbrl");
            File.WriteAllText(file, "<xbrl xmlns=\"http://www.xbrl.org/2003/instance\">" + string.Concat(Enumerable.Repeat("<x/>", 100000)) + "</xbrl>");
            var dialog = new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = file };
            dialogs.Answers.Enqueue(true);
            dialog.OKCommand.Execute(null);
            dialog.StopOperationCommand.Execute(null);
            await Until(() => !dialog.IsBusy);

            Assert.Empty(dialogs.Errors);
            Assert.Equal(new[] { "Загрузка данных отменена пользователем." }, dialogs.Notifications);
            Assert.Empty(data.Package.XBRLInstance.Facts);
        }

        [AvaloniaFact]
        public async Task LoadedCounterpartiesShowInTheOpenTableAndItsFilter()
        {
            await OpenLoansTable("ИмпортСтроки", 2025);
            await Load(new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = TestData.Path("report.xbrl") });

            await Until(() => main.View.Count == 1);
            Assert.EndsWith("7701000001", main.View.Single().Values[0].UiValue);
            Assert.Equal("250000", ((TableCellValue)main.View.Single().Values[1]).Value);
            Assert.Equal(new[] { "7701000001", "7702000002" }, main.TableFilterControlVM.Dimensions.Single(d => d.Qname.Name == "CounterpartyAxis").Members.Select(m => m.DisplayName).OrderBy(n => n));
        }

        [AvaloniaFact]
        public async Task CounterpartyOfARefusedFactIsNotTakenIntoThePackage()
        {
            await CreatePackage("ИмпортОтказ");
            string file = Path.Combine(folder, "report.xbrl"); // 7702000002's amount has a letter, its currency is left out
            File.WriteAllText(file, File.ReadAllText(TestData.Path("report.xbrl")).Replace(">100000<", ">1000x0<").Replace("<ex:LoanCurrency contextRef=\"c_branch_typed\" id=\"f_cur2\">ex:USD</ex:LoanCurrency>", ""));
            await Load(new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = file });

            Assert.DoesNotContain(data.Package.XBRLInstance.Facts, f => f.Value == "1000x0");
            Assert.Equal(new[] { "7701000001" }, data.Package.OpenedDimensions.Single(d => d.Qname.Name == "CounterpartyAxis").Domains.Select(d => d.DisplayName));
        }

        [AvaloniaFact]
        public async Task ReportWhoseSchemaRefHasNoHrefIsLoggedAndImported()
        {
            await CreatePackage("БезHref");
            string file = Path.Combine(folder, "report.xbrl");
            File.WriteAllText(file, File.ReadAllText(TestData.Path("report.xbrl")).Replace(" xlink:href=\"http://www.example.com/xbrl/test/ep.xsd\"", ""));
            await Load(new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = file });

            Assert.Contains(main.LogLoadCsv, r => r.Comment == "Элемент <schemaRef> должен иметь атрибут xlink:href");
            Assert.Equal(9, data.Package.XBRLInstance.Facts.Count);
        }

        [AvaloniaFact]
        public async Task ReportIsImportedIntoAPackageWhoseReportHasNoSchemaRef()
        {
            await CreatePackage("БезSchemaRef");
            dialogs.Answers.Enqueue(MessageBoxResult.Yes); // Закрыть пакет?
            await main.ClosePackageCommand.ExecuteAsync(null);
            string file = Path.Combine(folder, "БезSchemaRef.pkgx");
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Update)) // the package's report without its schemaRef
            using (Stream entry = zip.GetEntry("xbrl.xml").Open())
            {
                string report = new StreamReader(entry).ReadToEnd();
                entry.SetLength(0);
                using (var writer = new StreamWriter(entry))
                    writer.Write(System.Text.RegularExpressions.Regex.Replace(report, "<[^<]*schemaRef[^>]*>", ""));
            }
            await Open(false, file);
            Assert.Null(data.Package.XBRLInstance.SchemaReference);

            await Load(new AddReportDataControlViewModel(main) { IsReportDataXBRL = true, XbrlDataFileName = TestData.Path("report.xbrl") });

            Assert.Empty(dialogs.Errors);
            Assert.Equal(9, data.Package.XBRLInstance.Facts.Count);
            Assert.Equal("http://www.example.com/xbrl/test/ep.xsd", data.Package.XBRLInstance.SchemaReference.Value);
        }

        [AvaloniaFact]
        public async Task CsvSetFactsAreImported()
        {
            await CreatePackage("ИмпортCsv");
            var dialog = CsvDialog($"Активы,{Ns},ex:Assets,1000000,,c_inst,RUB,,,0,",
                                   $"Займы,{Ns},ex:LoanAmount,5000,,c_branch,RUB,,,0,");
            await Load(dialog);

            Assert.Empty(dialogs.Errors);
            Assert.True(dialog.DialogResult);
            var facts = data.Package.XBRLInstance.Facts;
            Assert.Equal("1000000", facts.Single(f => f.Metric.Name.EndsWith("Assets")).Value);
            Assert.Equal("Branch1", facts.Single(f => f.Metric.Name.EndsWith("LoanAmount")).Context.Scenario.ExplicitMembers.Single().Value.Name.Split(':').Last());
        }

        [AvaloniaFact]
        public async Task RowOfAnUnknownConceptIsLoggedNotImported()
        {
            await CreatePackage("Неизвестный");
            var dialog = CsvDialog($"Активы,{Ns},ex:Assets,1000000,,c_inst,RUB,,,0,",
                                   $"Нет такого,{Ns},ex:NoSuchConcept,5,,c_inst,RUB,,,0,");
            await Load(dialog);

            Assert.Single(data.Package.XBRLInstance.Facts);
            Assert.Contains(main.LogLoadCsv, r => r.Comment.Contains("NoSuchConcept") && r.NumberString == "3");

            string loadLog = Path.Combine(folder, "load.xlsx");
            Assert.True(main.LogLoadControlVM.SaveCsvLoadLogToXlsxCommand.CanExecute(null));
            dialogs.Answers.Enqueue(loadLog);
            await main.LogLoadControlVM.SaveCsvLoadLogToXlsxCommand.ExecuteAsync(null);
            Assert.Contains(PanelsTests.Rows(loadLog), r => r.Contains("NoSuchConcept"));
        }

        [AvaloniaFact]
        public async Task FactsAndUnitsBreakingTheRulesAreLoggedNotImported()
        {
            await CreatePackage("Правила");
            var dialog = CsvDialog($"Активы,{Ns},ex:Assets,1000000,,c_inst,RUB,,,0,",
                                   $"Обязательства,{Ns},ex:Liabilities,12x,,c_inst,RUB,,,0,",
                                   $"Займы,{Ns},ex:LoanAmount,5000,,c_branch,,,,0,",
                                   $"Название,{Ns},ex:OrganizationName,ООО,,c_inst,RUB,,,,",
                                   $"Коэффициент,{Ns},ex:CapitalRatio,0.05,,c_inst,E,,,4,");
            dialog.CsvUnitsFileName = WriteCsv("units.csv", "Unit ID,Content", "RUB,iso4217:RUB", "E,iso4217:RUB/");
            await Load(dialog);

            Assert.Equal("1000000", data.Package.XBRLInstance.Facts.Single().Value);
            Assert.All(new[] { "факта Liabilities", "факта LoanAmount", "факта OrganizationName", "единицы измерения id = E:" },
                s => Assert.Contains(main.LogLoadCsv, r => r.Comment.Contains(s)));
        }
    }
}
