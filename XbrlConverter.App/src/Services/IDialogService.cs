using System.ComponentModel;
using System.Threading.Tasks;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Messages, questions, file and folder choice and dialog windows of the program.
    /// </summary>
    public interface IDialogService
    {
        Task ShowError(string message);
        Task ShowInformation(string message);
        Task ShowNotification(string message);
        Task<bool> AskUser(string message);
        /// <summary>
        /// Three answers, so the caller can tell "No" from cancelling the whole action.
        /// </summary>
        Task<MessageBoxResult> AskUserYesNoCancel(string message);
        /// <summary>
        /// The filter is "name|.ext;.ext|name|.ext"; the chosen path, or null when cancelled.
        /// </summary>
        Task<string> FileOpen(string folder, string filter, bool multiselect = false);
        Task<string> FileSave(string fileName, string defaultExt, string filter);
        Task<string> FolderOpen(string folderPath, string title = null);
        /// <summary>
        /// Creates the view model of a dialog; it is shown by ShowDialogWindow.
        /// </summary>
        T CreateDialogWindow<T>();
        /// <summary>
        /// Shows the dialog of the view model (a new one when none is given) over the owner's window.
        /// </summary>
        Task<bool?> ShowDialogWindow<T>(INotifyPropertyChanged owner, T viewModel = default);
    }
}
