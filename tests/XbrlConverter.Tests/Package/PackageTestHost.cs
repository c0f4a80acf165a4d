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

        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

        /// <summary>
        /// The program's App (its styles and resources, which the windows need) without its start: a test
        /// opens the windows it shows.
        /// </summary>
        private class TestApp : XbrlConverter.App.App
        {
            public override void OnFrameworkInitializationCompleted()
            {
            }
        }

        private static TestDialogService Start()
        {
            // The program keeps its user settings under the config folder; the tests get their own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "pkg-tests-config"));
            TestData.InstallTaxonomy();
            var test = new TestDialogService();
            Program.ConfigureServices(s => s.AddSingleton<IDialogService>(test));
            return test;
        }
    }
}
