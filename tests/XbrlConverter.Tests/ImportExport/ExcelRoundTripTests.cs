using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.DependencyInjection;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using XbrlConverter.App.UIDialogs.AddReportDataDlg;
using XbrlConverter.App.UIDialogs.ExportToExcelDlg;
using XbrlConverter.App.UIDialogs.OpenModeChoiceDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Export;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using XbrlConverter.Tests.Panels;
using Xunit;

namespace XbrlConverter.Tests.ImportExport
{
    /// <summary>
    /// Export of the report's tables to Excel and import of that workbook into an empty package.
    /// </summary>
    public class ExcelRoundTripTests : ProgramTestBase
    {
        [AvaloniaFact]
        public async Task ExportedWorkbookImportsTheSameFacts()
        {
            var expected = await ExportAndImport(null);

            Assert.Empty(dialogs.Errors);
            Assert.Equal(4, expected.Count);
            Assert.Equal(expected, Loans(data.Package.XBRLInstance));
        }

        /// <summary>
        /// A value that the user turned into a formula is imported as the formula's result.
        /// </summary>
        [AvaloniaFact]
        public async Task FormulaCellImportsItsResult()
        {
            var expected = await ExportAndImport(workbook =>
            {
                var cell = Enumerable.Range(0, workbook.NumberOfSheets).Select(workbook.GetSheetAt).SelectMany(s => s.Cast<IRow>())
                    .SelectMany(r => r.Cells).First(c => c.CellType == CellType.Numeric && c.NumericCellValue == 100000);
                cell.SetCellFormula("50000*2");
                workbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
            });

            Assert.Empty(dialogs.Errors);
            Assert.Equal(expected, Loans(data.Package.XBRLInstance));
        }

        /// <summary>
        /// Past the row limit the tree export goes on in files numbered after the role, and a
        /// fraction is written in a later file as in the first.
        /// </summary>
        [AvaloniaFact]
        public async Task TreeExportPastTheRowLimitGoesOnInNumberedFiles()
        {
            await OpenReport();
            foreach (var loan in data.Package.XBRLInstance.Facts.Where(f => f.Metric.Name.EndsWith("LoanAmount")))
                loan.Value += ".5";
            var export = new ExportToExcelControlViewModel(main);
            export.OnLoaded();

            // The Loans role gives 18 rows, 8 to a file.
            var result = await new ExcelExporter().ProcessExportToExcel(data, dialogs, Ioc.Default.GetService<IDispatcherService>(), folder,
                export.TreeRoles.Select(r => r.Value).Where(r => r.Label == "Кредиты").ToList(), ExportToExcelMode.Default, true, 8, false, false, CancellationToken.None);

            Assert.Equal(ExportProcessResultType.Ok, result.Result);
            Assert.Equal(new[] { "Кредиты.xlsx", "Кредиты_2.xlsx", "Кредиты_3.xlsx" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Contains(PanelsTests.Rows(Path.Combine(folder, "Кредиты_2.xlsx")), r => r.Contains("|100000.5|"));
        }

        /// <summary>
        /// Exports the report's tables to Excel, lets an edit change the workbook, and imports it into
        /// the same report emptied; gives the loans before the export.
        /// </summary>
        private async Task<List<string>> ExportAndImport(Action<IWorkbook> edit)
        {
            await OpenReport();
            var export = new ExportToExcelControlViewModel(main);
            export.OnLoaded();
            export.TableIsActive = true;
            export.ExportFolderPathTable = folder;
            foreach (var role in export.TableRoles)
                role.IsSelected = true;
            await export.OKCommand.ExecuteAsync(null);
            string workbook = Path.Combine(folder, data.Package.Name + ".xlsx");
            Assert.True(File.Exists(workbook));
            var expected = Loans(data.Package.XBRLInstance);
            if (edit != null)
            {
                IWorkbook book;
                using (var stream = File.OpenRead(workbook))
                    book = new XSSFWorkbook(stream);
                edit(book);
                using (var stream = File.Create(workbook))
                    book.Write(stream);
            }

            // The same report emptied: a package of the same taxonomy and period without facts.
            Ioc.Default.GetService<IPackageService>().ClosePackage();
            await OpenReport();
            data.Package.XBRLInstance.Facts.Clear();
            var import = new AddReportDataControlViewModel(main) { IsReportDataXBRL = false, IsReportDataXLSX = true, XlsxDataFileName = workbook };
            await ImportTests.Load(import);
            return expected;
        }

        /// <summary>
        /// The facts of the report's table: loan amount and currency by counterparty.
        /// </summary>
        private static List<string> Loans(XbrlConverter.Instance.Instance instance)
        {
            return instance.Facts.Where(f => f.Metric.Name.Contains("Loan"))
                .Select(f => f.Metric.Name.Split(':').Last() + "|" + f.Context.Scenario?.TypedMembers.FirstOrDefault()?.Value + "|" + f.Value)
                .OrderBy(v => v).ToList();
        }
    }
}
