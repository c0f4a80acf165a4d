using System;
using System.IO;
using Avalonia;
using Avalonia.Headless;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using XbrlConverter.App;
using XbrlConverter.Services;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(XbrlConverter.Tests.Package.PackageTestHost))]
// The program's tests share one MainViewModel.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace XbrlConverter.Tests.Package
{
    /// <summary>
    /// Starts the program's services once, with the test taxonomy installed as version 2025 in the
    /// program's taxonomy folder and the dialogs answered by TestDialogService.
    /// </summary>
    public static class PackageTestHost
    {
        private static readonly Lazy<TestDialogService> dialogs = new Lazy<TestDialogService>(Start);

        public static TestDialogService Dialogs => dialogs.Value;

        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

        private static TestDialogService Start()
        {
            // The program keeps its user settings under the config folder; the tests get their own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "pkg-tests-config"));
            string folder = Path.Combine(AppContext.BaseDirectory, "Taxonomies");
            Copy(TestData.Path("taxonomy"), Path.Combine(folder, "2025"));
            File.WriteAllText(Path.Combine(folder, "Taxonomies.xml"),
                "<Taxonomies ActualVersion=\"2025\" AutoUpdate=\"false\" Url=\"\"><TaxonomyDescriptions>" +
                "<TaxonomyDescription Version=\"2025\" DateBegin=\"2025-01-01\" DateEnd=\"2099-12-31\" Comments=\"Тестовая\" Archive=\"\" Actual=\"true\" Complete=\"true\"/>" +
                "</TaxonomyDescriptions></Taxonomies>");
            var test = new TestDialogService();
            Program.ConfigureServices(s => s.AddSingleton<IDialogService>(test));
            return test;
        }

        private static void Copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
