using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.EditPeriodsDlg;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Settings
{
    /// <summary>
    /// The period parameters dialog on the test taxonomy (its date parameter refPeriodEnd, the
    /// report date 2025-12-31), run through the main view model in a new package.
    /// </summary>
    public class PeriodParametersTests
    {
        private readonly TestDialogService dialogs = PackageTestHost.Dialogs;
        private readonly MainViewModel main;
        private readonly IDataService data;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "periods-tests-" + Guid.NewGuid().ToString("N"));

        public PeriodParametersTests()
        {
            main = Ioc.Default.GetService<MainViewModel>();
            data = Ioc.Default.GetService<IDataService>();
            Ioc.Default.GetService<IPackageService>().ClosePackage();
            dialogs.Answers.Clear();
            dialogs.Errors.Clear();
            Directory.CreateDirectory(folder);
        }

        [AvaloniaFact]
        public async Task NewReportDateMovesTheValuesToItsContexts()
        {
            await OpenLoansTable();
            await AddCounterparty("7701000001");
            Edit((TableCellValue)main.View.Single().Values[1], "250000");

            dialogs.OnDialog = async vm =>
            {
                var periods = (EditPeriodsControlDlgViewModel)vm;
                periods.MoveData = true;
                ((ParameterDateValue)periods.View.Single(p => p.Name == "refPeriodEnd")).Value = new DateTime(2026, 12, 31);
                await periods.OKCommand.ExecuteAsync(null);
            };
            var view = main.View;
            await main.EditPeriodDataCommand.ExecuteAsync(null);
            await Until(() => main.View != view && main.View?.Count == 1 && main.View.Single().Values[1].Value == "250000");

            Assert.Empty(dialogs.Errors);
            Assert.Equal(new DateTime(2026, 12, 31), data.Package.CurrentContextPeriod.EndDate);
            var fact = data.Package.XBRLInstance.Facts.Single();
            Assert.Equal(new DateTime(2026, 12, 31), fact.Context.Period.Instant);
            Assert.Same(fact, ((TableCellValue)main.View.Single().Values[1]).InstanceFact);
        }

        private static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
            Dispatcher.UIThread.RunJobs();
            Assert.True(condition());
        }

        private async Task OpenLoansTable()
        {
            dialogs.OnDialog = async vm =>
            {
                var edit = (PackageEditControlViewModel)vm;
                edit.PackageName = "Периоды";
                edit.PackageFolderPath = folder;
                edit.OgrnValueMasked = "1027700000001";
                edit.Year = 2025;
                edit.SelectedItem_ReportPeriod = edit.ItemsNFOTypes.Single().ReportTypes.Single().ReportPeriodTypes.Single().ReportPeriodes.Single();
                await edit.ApplyPackageNameCommand.ExecuteAsync(null);
            };
            await main.CreatePackageCommand.ExecuteAsync(null);
            await dialogs.LastDialog;
            await Until(() => main.Tables?.Count > 0);
            main.SelectedTable = main.Tables.Single();
            await Until(() => main.View != null);
        }

        private static void Edit(TableCellValue cell, string text)
        {
            cell.BeginEdit();
            cell.UiEditValue = text;
            cell.EndEdit();
        }

        private async Task AddCounterparty(string id)
        {
            int rows = main.View.Count;
            dialogs.OnDialog = async vm =>
            {
                var add = (XbrlConverter.App.UIDialogs.AddOpenAspectDlg.AddOpenAspectControlViewModel)vm;
                add.NewMember = id;
                await add.OKCommand.ExecuteAsync(null);
            };
            var corner = (ITableCellHeader)data.Table.Tab[0, data.Table.HeaderXDepth - 1];
            await corner.AddAspectValueCommand.ExecuteAsync(XbrlTaxonomyNet.Table.Axis.y);
            await Until(() => main.View.Count > rows);
        }
    }
}
