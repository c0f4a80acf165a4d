using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.OpenModeChoiceDlg;
using XbrlConverter.App.UIDialogs.PackageEditDlg;
using XbrlConverter.App.UIDialogs.TaxonomyUpdateDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlConverter.Services;
using Xunit;

namespace XbrlConverter.Tests.Package
{
    /// <summary>
    /// The File tab's package jobs, run through the main view model's commands.
    /// </summary>
    public class PackageTests : ProgramTestBase
    {
        private const string Ogrn = "1027700000001";

        [AvaloniaFact]
        public async Task CreatedPackageKeepsItsValuesThroughSaveCloseAndOpen()
        {
            await CreatePackage("Тест");
            Assert.Empty(dialogs.Errors);
            string file = Path.Combine(folder, "Тест.pkgx");
            Assert.True(File.Exists(file));
            Assert.False(data.Package.IsChanged);

            XbrlConverter.Instance.Instance instance = data.Package.XBRLInstance;
            instance.Namespaces.AddNamespace("ex", "http://www.example.com/xbrl/test");
            instance.AddFact(new XbrlConverter.Instance.Context { Entity = data.Package.DefEntity, Period = data.Package.DefDurationPeriod }, "ex:OrganizationName", "", null, null, "ООО «Тест»", "f_name");
            data.Package.IsChanged = true;
            await main.SavePackageCommand.ExecuteAsync(null);
            Assert.False(data.Package.IsChanged);

            dialogs.Answers.Enqueue(MessageBoxResult.Yes); // Закрыть пакет?
            await main.ClosePackageCommand.ExecuteAsync(null);
            Assert.Null(data.Package);

            await Open(false, file);
            Assert.Empty(dialogs.Errors);
            Assert.Equal("Тест", data.Package.Name);
            Assert.Equal(OpenModeEnum.package, data.Package.OpenMode);
            Assert.Equal("ООО «Тест»", data.Package.XBRLInstance.Facts.Single(f => f.Id == "f_name").Value);
        }

        [AvaloniaFact]
        public async Task ValueTypedIntoACellMakesThePackageChangedAndClosingAsksToSaveIt()
        {
            await OpenLoansTable("Закрытие");
            await AddCounterparty("7701000001");
            await main.SavePackageCommand.ExecuteAsync(null);
            Assert.False(main.SavePackageCommand.CanExecute(null));

            bool saveEnabled = false; // the Save button follows the command's CanExecuteChanged
            EventHandler enabled = (s, e) => saveEnabled = main.SavePackageCommand.CanExecute(null);
            main.SavePackageCommand.CanExecuteChanged += enabled;
            Edit((TableCellValue)main.View.Single().Values[1], "250000");
            main.SavePackageCommand.CanExecuteChanged -= enabled;

            Assert.True(saveEnabled);
            dialogs.Answers.Enqueue(MessageBoxResult.Yes); // Закрыть пакет?
            dialogs.Answers.Enqueue(MessageBoxResult.Cancel); // Сохранить перед закрытием?
            await main.ClosePackageCommand.ExecuteAsync(null);
            Assert.NotNull(data.Package);
            Assert.Empty(dialogs.Answers);
        }

        [AvaloniaFact]
        public async Task OkInTheUnitsAndDecimalsDialogEnablesSave()
        {
            await CreatePackage("Разрядность");
            Assert.False(main.SavePackageCommand.CanExecute(null));
            dialogs.OnDialog = async vm =>
            {
                var units = (XbrlConverter.App.UIDialogs.DecimalsUnitsDlg.DecimalsUnitsControlViewModel)vm;
                units.DecimalsMonetary = 0;
                await units.OKCommand.ExecuteAsync(null);
            };
            bool saveEnabled = false; // the Save button follows the command's CanExecuteChanged
            EventHandler enabled = (s, e) => saveEnabled = main.SavePackageCommand.CanExecute(null);
            main.SavePackageCommand.CanExecuteChanged += enabled;
            await main.SetDecimalsForReportCommand.ExecuteAsync(null);
            main.SavePackageCommand.CanExecuteChanged -= enabled;

            Assert.True(saveEnabled);
        }

        [AvaloniaFact]
        public async Task PackageIsCreatedOnATaxonomyInstalledFromItsZip()
        {
            var update = new TaxonomyUpdateControlViewModel { LocalZip = TestData.Path("taxonomy.zip") };
            await update.UpdateLocalCommand.ExecuteAsync(null); // stored as Taxonomies/2024.zip
            try
            {
                await CreatePackage("Архив", version: "2024");
                Assert.Empty(dialogs.Errors);
                Assert.Equal("2024", data.Package.Version);
            }
            finally
            {
                dialogs.Answers.Enqueue(true); // Удалить версию таксономии 2024?
                await update.DeleteVersionCommand.ExecuteAsync(2024);
            }
        }

        /// <summary>
        /// Изменить twice, the second time after the package is saved and opened again (its period
        /// parameters are read back from the package).
        /// </summary>
        [AvaloniaFact]
        public async Task EditedPackageKeepsItsOwnPeriod()
        {
            await CreatePackage("Период", 2026); // the taxonomy's parameters default to 2025
            await Rename("Период 2");
            Assert.False(File.Exists(Path.Combine(folder, "Период.pkgx")));
            Assert.Equal(new DateTime(2026, 12, 31), data.Package.CurrentContextPeriod.EndDate);

            await main.SavePackageCommand.ExecuteAsync(null);
            dialogs.Answers.Enqueue(MessageBoxResult.Yes); // Закрыть пакет?
            await main.ClosePackageCommand.ExecuteAsync(null);
            await Open(false, Path.Combine(folder, "Период 2.pkgx"));
            await Rename("Период 3");
            Assert.Empty(dialogs.Errors);
            Assert.Equal(new DateTime(2026, 12, 31), data.Package.CurrentContextPeriod.EndDate);

            async Task Rename(string name)
            {
                dialogs.OnDialog = async vm =>
                {
                    var edit = (PackageEditControlViewModel)vm;
                    // The period tree selects the package's period, as the window's tree view does.
                    edit.SelectedItem_ReportPeriod = edit.ItemsNFOTypes.Single().ReportTypes.Single().ReportPeriodTypes.Single().ReportPeriodes.Single(p => p.IsSelected);
                    edit.PackageName = name;
                    await edit.ApplyPackageNameCommand.ExecuteAsync(null);
                };
                await main.EditPackageCommand.ExecuteAsync(null);
                await dialogs.LastDialog;
            }
        }

        [AvaloniaFact]
        public async Task ExitAsksToSaveAChangedPackage()
        {
            await CreatePackage("Выход");
            data.Package.IsChanged = true;
            dialogs.Answers.Enqueue(true); // Вы уверены, что хотите выйти?
            dialogs.Answers.Enqueue(MessageBoxResult.Cancel); // Сохранить?
            var closing = new System.ComponentModel.CancelEventArgs();
            main.OnClosing(closing);
            Assert.True(closing.Cancel);
            Assert.Empty(dialogs.Answers);
        }

        [AvaloniaFact]
        public async Task OpenedReportIsShownWithItsFactsAndOpenAxisMembers()
        {
            await Open(true, TestData.Path("report.xbrl"));
            Assert.Empty(dialogs.Errors);
            Assert.Equal(OpenModeEnum.xbrl, data.Package.OpenMode);
            Assert.Equal(Ogrn, data.Package.OgrnValue);
            Assert.Equal(9, data.Package.XBRLInstance.Facts.Count);
            HycDimensionExt counterparty = data.Package.OpenedDimensions.Single(d => d.Qname.Name == "CounterpartyAxis");
            Assert.Equal(new[] { "7701000001", "7702000002" }, counterparty.Domains.Select(d => d.DisplayName).OrderBy(v => v));
        }

        [AvaloniaFact]
        public async Task ReportingPackageHoldsTheReport()
        {
            await CreatePackage("Отправка");
            string outFolder = Path.Combine(folder, "out");
            Directory.CreateDirectory(outFolder);
            if (data.Package.IsChanged)
                dialogs.Answers.Enqueue(true); // Сохранить данные перед формированием?
            dialogs.Answers.Enqueue(outFolder);
            dialogs.Answers.Enqueue(false); // Открыть каталог с файлом?
            await main.СreateReportingPackegeCommand.ExecuteAsync(null);
            Assert.Empty(dialogs.Errors);

            string end = data.Package.GetEndPeriodDateForPackage().ToString("yyyyMMdd");
            using ZipArchive zip = ZipFile.OpenRead(Path.Combine(outFolder, $"XBRL_{Ogrn}_ep_{end}.zip"));
            Assert.Equal(new[] { $"XBRL_{Ogrn}_ep_{end}.xml" }, zip.Entries.Select(e => e.FullName));
        }

        [AvaloniaFact]
        public async Task ExistingReportingPackageIsOverwrittenOnlyAfterAsking()
        {
            await CreatePackage("Повтор");
            string end = data.Package.GetEndPeriodDateForPackage().ToString("yyyyMMdd");
            string zip = Path.Combine(folder, $"XBRL_{Ogrn}_ep_{end}.zip");
            File.WriteAllText(zip, "old");
            dialogs.Answers.Enqueue(folder);
            dialogs.Answers.Enqueue(true); // Файл уже существует. Перезаписать?
            dialogs.Answers.Enqueue(false); // Открыть каталог с файлом?
            await main.СreateReportingPackegeCommand.ExecuteAsync(null);
            Assert.Empty(dialogs.Answers);
            using ZipArchive archive = ZipFile.OpenRead(zip);
            Assert.Single(archive.Entries);
        }

        [AvaloniaFact]
        public async Task ReportOfAnUninstalledTaxonomyIsRefused()
        {
            string report = Path.Combine(folder, "other.xbrl");
            File.WriteAllText(report, File.ReadAllText(TestData.Path("report.xbrl")).Replace("http://www.example.com/xbrl/test/ep.xsd", "http://www.example.com/xbrl/other/ep.xsd"));
            await Open(true, report);
            Assert.Equal(new[] { "Не установлена таксономия с точкой входа http://www.example.com/xbrl/other/ep.xsd." }, dialogs.Errors);
            Assert.Null(data.Package);
        }

        [AvaloniaFact]
        public async Task EmptyPackageNameIsRefused()
        {
            PackageEditControlViewModel edit = null;
            dialogs.OnDialog = vm => { edit = (PackageEditControlViewModel)vm; return Task.CompletedTask; };
            await main.CreatePackageCommand.ExecuteAsync(null);
            await dialogs.LastDialog;
            edit.PackageName = "";
            Assert.Equal("Название пакета не должно быть пустым.", edit.ErrorName);
            Assert.False(edit.ApplyPackageNameCommand.CanExecute(null));
        }
    }
}
