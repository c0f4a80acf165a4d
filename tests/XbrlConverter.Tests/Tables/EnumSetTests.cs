using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.EnumSetDlg;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Tables
{
    /// <summary>
    /// The multi-value enumeration cell of the test taxonomy's table (loan purposes, an
    /// enumeration set of the Purposes domain), edited in EnumSetDlg in a new package.
    /// </summary>
    public class EnumSetTests
    {
        private readonly TestDialogService dialogs = PackageTestHost.Dialogs;
        private readonly MainViewModel main;
        private readonly IDataService data;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "enumset-tests-" + Guid.NewGuid().ToString("N"));

        public EnumSetTests()
        {
            main = Ioc.Default.GetService<MainViewModel>();
            data = Ioc.Default.GetService<IDataService>();
            Ioc.Default.GetService<IPackageService>().ClosePackage();
            dialogs.Answers.Clear();
            dialogs.Errors.Clear();
            Directory.CreateDirectory(folder);
        }

        [AvaloniaFact]
        public async Task MembersChosenInTheDialogAreStoredAsTheFactsValue()
        {
            await OpenLoansTable();
            await AddCounterparty("7701000001");
            var purposes = (TableCellValue)main.View.Single().Values[3];
            Assert.True(purposes.IsEnum2EnumerationSetItemType);

            dialogs.OnDialog = async vm =>
            {
                var set = (EnumSetControlViewModel)vm;
                foreach (var item in set.EnumItems.Where(i => i.Value.Label != "Оборотный капитал"))
                    item.IsSelected = true;
                await set.OKCommand.ExecuteAsync(null);
            };
            await purposes.EditEnum2SetValueCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            Assert.Equal("http://www.example.com/xbrl/test#Investment http://www.example.com/xbrl/test#Refinancing", data.Package.XBRLInstance.Facts.Single().Value);
            Assert.Equal("Инвестиции, Рефинансирование", purposes.UiValue);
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
                edit.PackageName = "Цели";
                edit.PackageFolderPath = folder;
                edit.OgrnValueMasked = "1027700000001";
                edit.SelectedItem_ReportPeriod = edit.ItemsNFOTypes.Single().ReportTypes.Single().ReportPeriodTypes.Single().ReportPeriodes.Single();
                await edit.ApplyPackageNameCommand.ExecuteAsync(null);
            };
            await main.CreatePackageCommand.ExecuteAsync(null);
            await dialogs.LastDialog;
            await Until(() => main.Tables?.Count > 0);
            main.SelectedTable = main.Tables.Single();
            await Until(() => main.View != null);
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
