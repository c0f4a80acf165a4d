using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.OpenModeChoiceDlg;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using Xunit;

namespace XbrlConverter.Tests.Package
{
    /// <summary>
    /// The program's services as PackageTestHost started them, with no package open, and the steps
    /// the tests share: a new package on the test taxonomy, its Loans table (concepts on x, the open
    /// counterparty axis on y, branches on z), a counterparty row, a typed cell value.
    /// </summary>
    public abstract class ProgramTestBase
    {
        protected readonly TestDialogService dialogs = PackageTestHost.Dialogs;
        protected readonly MainViewModel main;
        protected readonly IDataService data;
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        protected ProgramTestBase()
        {
            main = Ioc.Default.GetService<MainViewModel>();
            data = Ioc.Default.GetService<IDataService>();
            Ioc.Default.GetService<IPackageService>().ClosePackage();
            dialogs.Answers.Clear();
            dialogs.Errors.Clear();
            dialogs.Notifications.Clear();
            dialogs.Informations.Clear();
            Directory.CreateDirectory(folder);
        }

        protected static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
            Dispatcher.UIThread.RunJobs();
            Assert.True(condition());
        }

        /// <summary>
        /// The tables and tree roles the program fills in the background once a package's taxonomy
        /// is loaded (its commands do not await them): the test goes on, and ends, after them.
        /// </summary>
        protected Task TaxonomyShown() => Until(() => main.Tables?.Count > 0 && main.TreeRoles?.Count > 0);

        /// <summary>
        /// Файл → Создать, answered with the name, this test's folder, an OGRN and the taxonomy's one
        /// report period (in the given year), on the given taxonomy version or the one the dialog offers.
        /// </summary>
        protected async Task CreatePackage(string name, int? year = null, string version = null)
        {
            dialogs.OnDialog = async vm =>
            {
                var edit = (PackageEditControlViewModel)vm;
                edit.PackageName = name;
                edit.PackageFolderPath = folder;
                edit.OgrnValueMasked = "1027700000001";
                if (version != null)
                    edit.CurrentTaxonomInfo = edit.TaxomInfoList.Single(t => t.Ver == version);
                if (year != null)
                    edit.Year = year.Value;
                edit.SelectedItem_ReportPeriod = edit.ItemsNFOTypes.Single().ReportTypes.Single().ReportPeriodTypes.Single().ReportPeriodes.Single();
                await edit.ApplyPackageNameCommand.ExecuteAsync(null);
            };
            Assert.True(main.CreatePackageCommand.CanExecute(null));
            await main.CreatePackageCommand.ExecuteAsync(null);
            await dialogs.LastDialog;
            await TaxonomyShown();
        }

        protected async Task OpenLoansTable(string name, int? year = null)
        {
            await CreatePackage(name, year);
            main.SelectedTable = main.Tables.Single();
            await Until(() => main.View != null);
        }

        /// <summary>
        /// Файл → Открыть, answered in the open-mode dialog (XBRL report or package) and the file dialog.
        /// </summary>
        protected async Task Open(bool xbrl, string file)
        {
            dialogs.OnDialog = async vm =>
            {
                var choice = (OpenModeChoiceDlgControlViewModel)vm;
                choice.IsOpenXbrl = xbrl;
                await choice.OKCommand.ExecuteAsync(null);
            };
            dialogs.Answers.Enqueue(file);
            await main.OpenPackageCommand.ExecuteAsync(null);
            if (data.Package != null)
                await TaxonomyShown();
        }

        protected async Task OpenReport()
        {
            await Open(true, TestData.Path("report.xbrl"));
            Assert.Empty(dialogs.Errors);
        }

        /// <summary>
        /// A typed member of the counterparty axis added in the open dimensions dialog (its input box answered).
        /// </summary>
        protected Task AddCounterpartyInOpenDimensions(string id) => EditCounterpartyInOpenDimensions(id, dims => dims.AddTypedMemberCommand);

        /// <summary>
        /// The open dimensions dialog: the counterparty axis, or its member when one is named, selected, the
        /// dialog's command run with its input box answered with text, then Сохранить.
        /// </summary>
        protected Task EditCounterpartyInOpenDimensions(string text, Func<XbrlConverter.App.UIDialogs.OpenDimensionsDlg.OpenDimensionsControlViewModel, CommunityToolkit.Mvvm.Input.AsyncRelayCommand> command, string member = null) =>
            InOpenDimensions(async (dims, axis) =>
            {
                dims.SelectedItem = member == null ? axis : axis.Members.Single(m => m.Label == member);
                await command(dims).ExecuteAsync(null);
            }, text);

        /// <summary>
        /// The open dimensions dialog from Настройки: steps run on it and its counterparty axis, its input boxes
        /// answered with texts in turn, then Сохранить.
        /// </summary>
        protected async Task InOpenDimensions(Func<XbrlConverter.App.UIDialogs.OpenDimensionsDlg.OpenDimensionsControlViewModel, DimensionAxis, Task> steps, params string[] texts)
        {
            var answers = new System.Collections.Generic.Queue<string>(texts);
            dialogs.OnDialog = async vm =>
            {
                if (vm is XbrlConverter.App.UIDialogs.OpenDimensionsDlg.InputBoxViewModel input)
                {
                    input.Text = answers.Dequeue();
                    input.OKCommand.Execute(null);
                    return;
                }
                var dims = (XbrlConverter.App.UIDialogs.OpenDimensionsDlg.OpenDimensionsControlViewModel)vm;
                await steps(dims, dims.Axises.Single(a => a.Dimension.Qname.Name == "CounterpartyAxis"));
                await dims.OKCommand.ExecuteAsync(null);
            };
            await main.EditOpenDimensionsCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// The corner header's add button on the open counterparty axis, answered in AddOpenAspectDlg.
        /// </summary>
        protected async Task AddCounterparty(string id)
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

        protected static void Edit(TableCellValue cell, string text)
        {
            cell.BeginEdit();
            cell.UiEditValue = text;
            cell.EndEdit();
        }
    }
}
