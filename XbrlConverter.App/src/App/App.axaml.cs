/*
 * Starts the Avalonia application: once the markup is loaded, it opens the main window. It then
 * allows only one running copy unless configuration permits many, and finally starts the main view
 * model's auto-update. The window is shown before the instance check, so a second copy briefly
 * shows its window, reports an error and exits. View models and services are fetched from the
 * CommunityToolkit Ioc container on each access, so the container must be set up before these
 * members run.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using XbrlConverter.App.ViewModels;
using CommunityToolkit.Mvvm.DependencyInjection;
using HanumanInstitute.MvvmDialogs;
using DialogService = HanumanInstitute.MvvmDialogs.Avalonia.DialogService;
using System;
using System.ComponentModel;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Data.Core.Plugins;
using XbrlConverter.Services;
using XbrlConverter.App.UIDialogs.InformationProgramDlg;

namespace XbrlConverter.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the named mutex stays referenced for the rest of the process
        /// after it is created.
        /// </summary>
        private static System.Threading.Mutex singleInstanceMutex;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }
        
        public override async void OnFrameworkInitializationCompleted()
        {
            // Removes the first entry of Avalonia's binding data validators; RemoveAt throws if
            // that list is empty.
            BindingPlugins.DataValidators.RemoveAt(0);
            GC.KeepAlive(typeof(DialogService)); 

            // Here DialogService is the static property below, and the main view model's window
            // opens with a null owner.
            DialogService.Show(null as INotifyPropertyChanged, MainViewModel);

            base.OnFrameworkInitializationCompleted();

            // проверяем попытку повторного запуска
            bool newInstanceAllowed = false;
            try
            {
                // Any failure while reading the setting is swallowed and leaves the default false,
                // so single-instance mode is then enforced.
                newInstanceAllowed = Ioc.Default.GetService<IConfigurationService>().GetConfigurationValue<bool>("ManyInstancesAllowed");
            }
            catch
            {
            }

            if (!newInstanceAllowed)
            {
                bool createdNew;
                // The Global\ prefix makes the name visible across sessions; createdNew is false
                // when a mutex of this name already exists.
                singleInstanceMutex = new System.Threading.Mutex(true, "Global\\ConverterXbrl", out createdNew);
                if (!createdNew)
                {                    
                    await Ioc.Default.GetService<XbrlConverter.Services.IDialogService>().ShowError($"Приложение \"Конвертер XBRL\" уже запущено. Разрешен запуск только одного экземпляра.");                  
                    // Exit runs only after the error dialog is awaited, so the message is shown
                    // before the process ends.
                    Environment.Exit(0);                    
                }
            }      


            // Reached only by the copy that keeps running.
            MainViewModel.RunAutoUpdate();



        }

        /// <summary>
        /// Each read queries the container again; the null-forgiving operator means a missing
        /// registration surfaces only when the result is used.
        /// </summary>
        public static MainViewModel MainViewModel => Ioc.Default.GetService<MainViewModel>()!;
        public static HanumanInstitute.MvvmDialogs.IDialogService DialogService => Ioc.Default.GetService<HanumanInstitute.MvvmDialogs.IDialogService>()!;

        public static InformationProgramControlViewModel InformationProgramControl => Ioc.Default.GetService<InformationProgramControlViewModel>()!;

    }
}
