/*
 * Drives a dialog that either adds chosen files to the package as attachments or edits one
 * attachment's description. Init sets the mode and seeds the path list, the browse and delete
 * commands edit that list, and the add command applies one shared comment to every listed path. It
 * then marks the package changed and closes the dialog with true, while cancel closes it with
 * false.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs.PackageFileDlg
{
    /// <summary>
    /// Adds files to the package's attachments, or changes the description of one attachment.
    /// </summary>
    public partial class PackageFileControlViewModel : XbrlConverterBaseViewModel
    {
        [ObservableProperty]
        private string windowTitle;

        [ObservableProperty]
        private bool isNew;

        [ObservableProperty]
        private bool enableDescription;

        [ObservableProperty]
        private string description;

        public ObservableCollection<string> SelectedFilePaths { get; } = new ObservableCollection<string>();

        public ObservableCollection<object> SelectedItems { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// Null opens the dialog for new files; a file item opens it to edit that attachment's
        /// description.
        /// </summary>
        public void Init(FileItem file)
        {
            // Init must run before the dialog is used, because IsNew decides which branch
            // AddFileToPackageCommandExecute takes.
            IsNew = file == null;
            // Clearing keeps paths from an earlier use of this view model from carrying over.
            SelectedFilePaths.Clear();
            if (file != null)
            {
                SelectedFilePaths.Add(file.Name);
                Description = file.Description;
                // The description checkbox starts ticked only when the attachment already has a
                // non-empty description.
                EnableDescription = !string.IsNullOrEmpty(file.Description);
            }
        }

        private AsyncRelayCommand _browseFileToPackageCommand;
        public AsyncRelayCommand BrowseFileToPackageCommand => _browseFileToPackageCommand ??= new AsyncRelayCommand(() => _uex.Invoke(async () =>
        {
            string fileName = await SingletonDialogService.FileOpen("", "Все файлы (*.*)|.*", true);
            // An empty result from the picker is ignored, and a path already in the list is
            // skipped, so each path appears once.
            if (!string.IsNullOrEmpty(fileName) && !SelectedFilePaths.Contains(fileName))
            {
                SelectedFilePaths.Add(fileName);
            }
        }));

        private RelayCommand _deleteSelectedFileCommand;
        public RelayCommand DeleteSelectedFileCommand => _deleteSelectedFileCommand ??= new RelayCommand(() =>
        {
            // The selected paths are copied with ToList before any are removed, so the loop is not
            // reading the live selection while removing from the path list.
            foreach (string path in SelectedItems.OfType<string>().ToList())
            {
                SelectedFilePaths.Remove(path);
            }
        });

        private AsyncRelayCommand _addFileToPackageCommand;
        public AsyncRelayCommand AddFileToPackageCommand => _addFileToPackageCommand ??= new AsyncRelayCommand(() => _uex.Invoke(AddFileToPackageCommandExecute));

        private RelayCommand _cancelFileToPackageCommand;
        public RelayCommand CancelFileToPackageCommand => _cancelFileToPackageCommand ??= new RelayCommand(() => CloseDialog(false));

        /// <summary>
        /// New files are put into the package with the description; for an existing attachment only
        /// its description is stored.
        /// </summary>
        public Task AddFileToPackageCommandExecute()
        {
            // An unticked checkbox stores an empty comment even if text was typed, and a null
            // description also becomes an empty string.
            string comment = EnableDescription ? Description ?? "" : "";
            if (IsNew)
            {
                foreach (string path in SelectedFilePaths)
                {
                    _pkg.PutAttachmentFromFile(path, comment);
                }
            }
            else
            {
                foreach (string name in SelectedFilePaths)
                {
                    // In edit mode the list holds the attachment's Name set by Init, so the
                    // comment is written under that name.
                    _pkg.UpdateAttachmentComment(name, comment);
                }
            }
            // The package is flagged as changed in both modes, whether or not any value actually
            // differs.
            _data.Package.IsChanged = true;
            CloseDialog(true);
            return Task.CompletedTask;
        }
    }
}
