using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.OpenModeChoiceDlg;
using XbrlConverter.App.UIDialogs.ValidateDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using XbrlConverter.Tests.Panels;
using Xunit;

namespace XbrlConverter.Tests.Validation
{
    /// <summary>
    /// The report checks: formula assertions and comparison with an earlier period, run on the
    /// test report opened for viewing.
    /// </summary>
    public class ValidationTests : ProgramTestBase
    {
        /// <summary>
        /// «Проверить»: the dialog lists the taxonomy's assertions; the given ones are ticked (all with the
        /// header box when none is given) and the dialog's «Проверить» runs the check.
        /// </summary>
        private async Task Validate(params string[] ticked)
        {
            dialogs.OnDialog = async vm =>
            {
                var validate = (ValidateControlViewModel)vm;
                Assert.Equal(new[] { "ea_name", "va_assets", "va_ratio" }, validate.Assertions.Select(a => a.Value).Order());
                if (ticked.Length == 0)
                    validate.IsAllFormulaSelected = true;
                foreach (var row in validate.Assertions.Where(a => ticked.Contains(a.Value)))
                    row.IsSelected = true;
                Assert.True(validate.OKCommand.CanExecute(null));
                await validate.OKCommand.ExecuteAsync(null);
            };
            main.ValidateInstanceCommand.Execute(null);
            await dialogs.LastDialog;
        }

        [AvaloniaFact]
        public async Task FailedAssertionIsShownInTheAssertionLog()
        {
            await OpenReport();
            await Validate();

            Assert.Empty(dialogs.Errors);
            var entry = Assert.Single(main.AssertionLogControlVM.AssertionLog);
            Assert.Equal("va_ratio", entry.AssertionId);
            Assert.Equal(XbrlConverter.Enums.EvaluationResultEnum.NotSatsified, entry.EvaluationResult);
            Assert.Contains(entry.Details, d => d.VariableName.EndsWith("CapitalRatio") && d.Value == "0.05");
        }

        [AvaloniaFact]
        public async Task AssertionLogIsExportedToExcel()
        {
            string file = Path.Combine(Path.GetTempPath(), "assertions-" + Guid.NewGuid().ToString("N") + ".xlsx");
            await OpenReport();
            await Validate("va_ratio");
            dialogs.Answers.Enqueue(file);
            await main.AssertionLogControlVM.ExportAssertionLogToExcelCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            using var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(file);
            var sheet = workbook.GetSheetAt(0);
            Assert.Equal("Журнал проверки", sheet.SheetName);
            Assert.Equal("va_ratio", sheet.GetRow(1).GetCell(0).StringCellValue);
        }

        [AvaloniaFact]
        public async Task ChangedEarlierPeriodValueIsShownInTheComparison()
        {
            string earlier = Path.Combine(Path.GetTempPath(), "earlier-" + Guid.NewGuid().ToString("N") + ".xbrl");
            File.WriteAllText(earlier, File.ReadAllText(TestData.Path("report.xbrl")).Replace(">1000000<", ">900000<"));
            await OpenReport();
            data.Package.ContextPeriods.Add(new ContextPeriod(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)) { Name = "2025", XbrlFileName = earlier });

            await main.ValidatePrevPeriodInstanceCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            var row = Assert.Single(main.PeriodCompareLogControlVM.PeriodCompareTable);
            Assert.Contains("1000000", row);
            Assert.Contains("900000", row);

            string compareLog = Path.Combine(folder, "compare.xlsx");
            Assert.True(main.PeriodCompareLogControlVM.ExportToXlsxCommand.CanExecute(null));
            dialogs.Answers.Enqueue(compareLog);
            await main.PeriodCompareLogControlVM.ExportToXlsxCommand.ExecuteAsync(null);
            Assert.Contains(PanelsTests.Rows(compareLog), r => r.Contains("900000") && r.Contains("1000000"));
        }
    }
}
