using Avalonia;
using CommunityToolkit.Mvvm.DependencyInjection;
using HanumanInstitute.MvvmDialogs.Avalonia;
using HanumanInstitute.MvvmDialogs.Avalonia.MessageBox;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using XbrlConverter.App.UIDialogs.InformationProgramDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Services;

namespace XbrlConverter.App
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ConfigureServices();
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }

        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();

        /// <summary>
        /// Every service the program takes from Ioc.Default; called once, before the application starts.
        /// replace may register other implementations over these (the last registration wins).
        /// </summary>
        public static void ConfigureServices(Action<IServiceCollection> replace = null)
        {
            var path = new PathService();
            // Package archives (ZipFileExt) name their entries in code page 866.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            log4net.GlobalContext.Properties["LogFolder"] = path.LogFolderPath;
            log4net.Config.XmlConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly), new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));

            var services = new ServiceCollection();
            services.AddSingleton<IPathService>(path);
            services.AddSingleton<ILogService, LogService>();
            services.AddSingleton<IConfigurationService, ConfigurationService>();
            services.AddSingleton<HanumanInstitute.MvvmDialogs.IDialogService>(_ => new DialogService(
                new DialogManager(viewLocator: new ViewLocator(), dialogFactory: new DialogFactory().AddMessageBox()),
                viewModelFactory: t => Ioc.Default.GetService(t) ?? ActivatorUtilities.CreateInstance(Ioc.Default, t)));
            services.AddSingleton<IDialogService, UserDialogService>();
            services.AddSingleton<IDispatcherService, DispatcherService>();
            services.AddSingleton<IContextHelpService>(_ => OperatingSystem.IsWindows() ? new ContextHelpService() : new ContextHelpServiceLinux());
            services.AddSingleton<IExcelService, ExcelService>();
            services.AddSingleton<IDataService, DataService>();
            services.AddSingleton<IPackageService, PackageService>();
            services.AddSingleton<IUnhandledExeptionsService, UnhandledExeptionsService>();
            services.AddSingleton<IFilterService, FilterService>();
            services.AddSingleton<IDocService, DocService>();
            services.AddSingleton<ICellSyncService, CellSyncService>();
            services.AddSingleton<IXsdTypeConverterService, XsdTypeConverterService>();
            services.AddSingleton<IXbrlCsvValidator>(s => new XbrlCsvValidatorAdapter(
                s.GetService<IConfigurationService>().GetConfigurationValue("XbrlCsvValidatorPort", 8080), path, s.GetService<ILogService>()));
            services.AddSingleton<MainViewModel>();
            services.AddTransient<InformationProgramControlViewModel>();
            replace?.Invoke(services);
            Ioc.Default.ConfigureServices(services.BuildServiceProvider());
        }
    }
}
