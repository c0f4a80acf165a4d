using CommunityToolkit.Mvvm.DependencyInjection;
using HanumanInstitute.MvvmDialogs;
using HanumanInstitute.MvvmDialogs.FileSystem;
using HanumanInstitute.MvvmDialogs.FrameworkDialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using XbrlConverter.App.ViewModels;

namespace XbrlConverter.Services
{
    /// <summary>
    /// The program's dialogs (SingletonDialogService) on HanumanInstitute's dialog service; messages are shown over the main window.
    /// </summary>
    public class UserDialogService : IDialogService
    {
        private const string Title = "Конвертер XBRL";
        private readonly HanumanInstitute.MvvmDialogs.IDialogService dialogs;

        public UserDialogService(HanumanInstitute.MvvmDialogs.IDialogService dialogs)
        {
            this.dialogs = dialogs;
        }

        private static INotifyPropertyChanged Owner => Ioc.Default.GetService<MainViewModel>();

        public Task ShowError(string message) => dialogs.ShowMessageBoxAsync(Owner, message, Title, MessageBoxButton.Ok, MessageBoxImage.Error);

        public Task ShowInformation(string message) => dialogs.ShowMessageBoxAsync(Owner, message, Title, MessageBoxButton.Ok, MessageBoxImage.Information);

        public Task ShowNotification(string message) => dialogs.ShowMessageBoxAsync(Owner, message, Title, MessageBoxButton.Ok, MessageBoxImage.Warning);

        public async Task<bool> AskUser(string message)
        {
            return await dialogs.ShowMessageBoxAsync(Owner, message, Title, MessageBoxButton.YesNo, MessageBoxImage.None) == true;
        }

        public async Task<MessageBoxResult> AskUserYesNoCancel(string message)
        {
            var answer = await dialogs.ShowMessageBoxAsync(Owner, message, Title, MessageBoxButton.YesNoCancel, MessageBoxImage.None);
            return answer == true ? MessageBoxResult.Yes : answer == false ? MessageBoxResult.No : MessageBoxResult.Cancel;
        }

        public async Task<string> FileOpen(string folder, string filter, bool multiselect = false)
        {
            var settings = new OpenFileDialogSettings { Filters = ParseFilter(filter) };
            if (!string.IsNullOrEmpty(folder))
            {
                settings.SuggestedStartLocation = new DesktopDialogStorageFolder(folder);
            }
            var file = await dialogs.ShowOpenFileDialogAsync(Owner, settings);
            return file?.LocalPath;
        }

        public async Task<string> FileSave(string fileName, string defaultExt, string filter)
        {
            var settings = new SaveFileDialogSettings { SuggestedFileName = fileName, DefaultExtension = defaultExt, Filters = ParseFilter(filter) };
            var file = await dialogs.ShowSaveFileDialogAsync(Owner, settings);
            return file?.LocalPath;
        }

        public async Task<string> FolderOpen(string folderPath, string title = null)
        {
            var settings = new OpenFolderDialogSettings { Title = title ?? "" };
            if (!string.IsNullOrEmpty(folderPath))
            {
                settings.SuggestedStartLocation = new DesktopDialogStorageFolder(folderPath);
            }
            var folder = await dialogs.ShowOpenFolderDialogAsync(Owner, settings);
            return folder?.LocalPath;
        }

        public T CreateDialogWindow<T>()
        {
            return (T)dialogs.CreateViewModel(typeof(T));
        }

        public Task<bool?> ShowDialogWindow<T>(INotifyPropertyChanged owner, T viewModel = default)
        {
            object vm = viewModel ?? CreateDialogWindow<T>();
            return dialogs.ShowDialogAsync(owner ?? Owner, (IModalDialogViewModel)vm);
        }

        /// <summary>
        /// "Файлы Excel (*.xlsx)|.xlsx|Все файлы (*.*)|.*" gives one filter for each name and its extensions.
        /// </summary>
        private static List<FileFilter> ParseFilter(string filter)
        {
            var filters = new List<FileFilter>();
            var parts = (filter ?? "").Split('|');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                var extensions = parts[i + 1].Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => e.Trim().TrimStart('*').TrimStart('.')).Where(e => e.Length > 0).ToList();
                filters.Add(new FileFilter(parts[i].Trim(), extensions));
            }
            return filters;
        }
    }
}
