using System.Windows;

namespace XBRLConverter.Services
{
    public interface IDialogService
    {
        void ShowError(string message);
        /// <summary>
        /// Takes the exception as well as the text, for errors no handler caught.
        /// </summary>
        void ShowUnhandledError(string message, System.Exception exception);
        void ShowInformation(string message);
        bool AskUser(string message);
        /// <summary>
        /// Three answers, so the caller can tell "No" from cancelling the whole action.
        /// </summary>
        MessageBoxResult AskUserYesNoCancel(string message);
        void ShowNotification(string message);

        /// <summary>
        /// Покажет диалог сохранения файла
        /// </summary>
        /// <param name="filename">При отображении диалогового окна доступен только для получения значения</param>
        /// <param name="defaultExt"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        bool FileSave(ref string filename, string defaultExt, string filter);
        /// <summary>
        /// filename is passed by ref: it seeds the dialog and receives the chosen path when the
        /// method returns true.
        /// </summary>
        bool FileOpen(ref string filename, string defaultExt, string filter);
        /// <summary>
        /// description is optional, null by default.
        /// </summary>
        bool FolderOpen(ref string folderpath, string description = null);


        /// <summary>
        /// T selects the window type to build; the window is not shown until ShowDialogWindow is
        /// called.
        /// </summary>
        IUIWindow CreateDialogWindow<T>();

        /// <summary>
        /// Null, true or false, as WPF Window.ShowDialog returns.
        /// </summary>
        bool? ShowDialogWindow(IUIWindow window);

    }

}
