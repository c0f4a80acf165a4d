using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Services;

namespace XbrlConverter.Tests.Package
{
    /// <summary>
    /// Stands in for the program's dialogs: questions and file choices take the queued answers in
    /// turn, a dialog window is loaded (OnLoaded where its view model is IViewLoaded, as the program's
    /// dialog service does) and handed to OnDialog (the user's part), errors and notifications are kept.
    /// </summary>
    public class TestDialogService : IDialogService
    {
        public Queue<object> Answers { get; } = new Queue<object>();

        public List<string> Errors { get; } = new List<string>();

        public List<string> Notifications { get; } = new List<string>();

        public List<string> Informations { get; } = new List<string>();

        public Func<object, Task> OnDialog { get; set; } = _ => Task.CompletedTask;

        /// <summary>
        /// Some commands open their dialog without awaiting it; the test awaits this instead.
        /// </summary>
        public Task LastDialog { get; private set; } = Task.CompletedTask;

        public Task ShowError(string message)
        {
            Errors.Add(message);
            return Task.CompletedTask;
        }

        public Task ShowInformation(string message)
        {
            Informations.Add(message);
            return Task.CompletedTask;
        }

        public Task ShowNotification(string message)
        {
            Notifications.Add(message);
            return Task.CompletedTask;
        }

        public Task<bool> AskUser(string message) => Task.FromResult((bool)Answers.Dequeue());

        public Task<MessageBoxResult> AskUserYesNoCancel(string message) => Task.FromResult((MessageBoxResult)Answers.Dequeue());

        public Task<string> FileOpen(string folder, string filter, bool multiselect = false) => Task.FromResult((string)Answers.Dequeue());

        public Task<string> FileSave(string fileName, string defaultExt, string filter) => Task.FromResult((string)Answers.Dequeue());

        public Task<string> FolderOpen(string folderPath, string title = null) => Task.FromResult((string)Answers.Dequeue());

        public T CreateDialogWindow<T>() => (T)(Ioc.Default.GetService(typeof(T)) ?? ActivatorUtilities.CreateInstance(Ioc.Default, typeof(T)));

        public async Task<bool?> ShowDialogWindow<T>(INotifyPropertyChanged owner, T viewModel = default)
        {
            object vm = viewModel ?? CreateDialogWindow<T>();
            (vm as HanumanInstitute.MvvmDialogs.IViewLoaded)?.OnLoaded();
            Task shown = OnDialog(vm);
            LastDialog = shown;
            await shown;
            return (vm as XbrlConverterBaseViewModel)?.DialogResult;
        }
    }
}
