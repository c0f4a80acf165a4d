using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.AddReportDataDlg;
using XbrlConverter.App.UIDialogs.ExportToExcelDlg;
using XbrlConverter.App.UIDialogs.OpenModeChoiceDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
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

            // The same report emptied: a package of the same taxonomy and period without facts.
            Ioc.Default.GetService<IPackageService>().ClosePackage();
            await OpenReport();
            data.Package.XBRLInstance.Facts.Clear();
            var import = new AddReportDataControlViewModel(main) { IsReportDataXBRL = false, IsReportDataXLSX = true, XlsxDataFileName = workbook };
            await ImportTests.Load(import);

            Assert.Empty(dialogs.Errors);
            Assert.Equal(4, expected.Count);
            Assert.Equal(expected, Loans(data.Package.XBRLInstance));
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
