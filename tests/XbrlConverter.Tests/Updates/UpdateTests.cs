using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.App.UIDialogs.TaxonomyUpdateDlg;
using XbrlConverter.App.UIDialogs.UpdateProgramDlg;
using XbrlConverter.Services;
using XbrlConverter.Tests.Package;
using Xunit;

namespace XbrlConverter.Tests.Updates
{
    /// <summary>
    /// Program and taxonomy updates from the update server stand-in (stubs/UpdateServer) on this machine.
    /// The test taxonomy's archive says it is version 2024.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly TestDialogService dialogs = PackageTestHost.Dialogs;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "upd-tests-" + Guid.NewGuid().ToString("N"));
        private readonly int port = TestData.FreePort();
        private readonly HttpListener server;
        private readonly IPackageService pkg = Ioc.Default.GetService<IPackageService>();

        public UpdateTests()
        {
            dialogs.Answers.Clear();
            dialogs.Errors.Clear();
            Directory.CreateDirectory(Path.Combine(folder, "taxonomies"));
            Directory.CreateDirectory(Path.Combine(folder, "program"));
            File.Copy(TestData.Path("taxonomy.zip"), Path.Combine(folder, "taxonomies", "taxonomy-2024.zip"));
            server = UpdateServer.UpdateServerHost.Start(folder, port);
        }

        public void Dispose()
        {
            server.Close();
            Directory.Delete(folder, true);
        }

        private async Task Delete(TaxonomyUpdateControlViewModel vm)
        {
            dialogs.Answers.Enqueue(true);
            await vm.DeleteVersionCommand.ExecuteAsync(2024);
            Assert.False(pkg.IsTaxonomyLoaded("2024"));
        }

        [AvaloniaFact]
        public async Task TaxonomyIsInstalledFromServer()
        {
            var vm = new TaxonomyUpdateControlViewModel { Url = $"http://127.0.0.1:{port}/taxonomies/" };
            await vm.TaxonomyListLoadCommand.ExecuteAsync(null);
            Assert.False(vm.Taxonomies.Single(t => t.Version == 2024).Complete);

            await vm.LoadVersionCommand.ExecuteAsync(2024);
            Assert.Empty(dialogs.Errors);
            Assert.True(vm.Taxonomies.Single(t => t.Version == 2024).Complete);
            Assert.True(pkg.IsTaxonomyLoaded("2024"));
            await Delete(vm);
        }

        [AvaloniaFact]
        public async Task TaxonomyIsInstalledFromZipOnce()
        {
            var vm = new TaxonomyUpdateControlViewModel { LocalZip = TestData.Path("taxonomy.zip") };
            await vm.UpdateLocalCommand.ExecuteAsync(null);
            Assert.Empty(dialogs.Errors);
            Assert.True(pkg.IsTaxonomyLoaded("2024"));

            await vm.UpdateLocalCommand.ExecuteAsync(null);
            Assert.Contains("Эта версия таксономии уже загружена", dialogs.Errors.Single());
            await Delete(vm);
        }

        [AvaloniaFact]
        public async Task UnreachableServerEndsWithMessage()
        {
            var vm = new TaxonomyUpdateControlViewModel { Url = $"http://127.0.0.1:{TestData.FreePort()}/taxonomies/" };
            await vm.TaxonomyListLoadCommand.ExecuteAsync(null);
            Assert.Equal("Сервер обновлений недоступен", dialogs.Errors.Single());
        }

        [AvaloniaFact]
        public async Task NewerProgramIsDownloaded()
        {
            foreach (string installer in new[] { "xbrlconverter-99.0.0.0-linux-x64.deb", "xbrlconverter-99.0.0.0-windows-x64.exe", "xbrlconverter-0.1.0.0-linux-x64.deb" })
                File.WriteAllText(Path.Combine(folder, "program", installer), installer);
            var vm = new UpdateProgramControlViewModel { Url = $"http://127.0.0.1:{port}/program/" };
            dialogs.Answers.Enqueue(true);  // загрузить сейчас
            dialogs.Answers.Enqueue(false); // обновить позже
            await vm.UpdateFromUrlCommand.ExecuteAsync(null);

            Assert.Empty(dialogs.Errors);
            string downloaded = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Temp"), "xbrlconverter-*").Single();
            Assert.StartsWith("xbrlconverter-99.0.0.0-", File.ReadAllText(downloaded));
        }
    }
}
