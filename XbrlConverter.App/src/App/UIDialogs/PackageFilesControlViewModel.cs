/*
 * Exposes the files of the current package to the view, together with the commands that act on
 * them. Package reset and package loaded messages swap the bound collection. Edit and add open the
 * package file dialog, and delete removes an attachment after confirmation. Edit and delete are
 * enabled only when the package is open in package mode, and add also requires a package.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using XbrlConverter.Model;

using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using HanumanInstitute.MvvmDialogs;

namespace XbrlConverter.App.UIDialogs
{
    public class PackageFilesControlViewModel : XbrlConverterBaseViewModel
                                                , IRecipient<PackageSetNullMessage>
                                                , IRecipient<PackageLoadedMessage>
    {
        protected MainViewModel? _mvm;

        public PackageFilesControlViewModel(MainViewModel mvm)
            : base()
        {
            _mvm = mvm;
        }

        public void Receive(PackageSetNullMessage message)
        {
            // Clearing the reference empties the bound file view when the package is reset.
            Files = null;
        }

        public void Receive(PackageLoadedMessage message)
        {
            // Takes the package's own collection reference rather than a copy, so later additions
            // or removals on that collection show up in the view without another message.
            Files = _data.Package.Files;
        }

        /// <summary>
        /// Read-only passthrough to the shared data's package, with no change notification; it
        /// reflects whichever package is current at the moment it is read.
        /// </summary>
        public PackageModel? Package
        {
            get
            {
                return _data.Package;
            }
        }


        private ObservableCollection<FileItem>? _files;
        public ObservableCollection<FileItem>? Files
        {
            get { return _files; }
            set
            {
                _files = value;
                OnPropertyChanged(nameof(Files));
            }
        }

        #region DeleteFileToPackageCommand
        private AsyncRelayCommand<object>? _deleteFileToPackageCommand;
        public AsyncRelayCommand<object> DeleteFileToPackageCommand
        {
            get
            {
                // Enabled only in package open mode; if the data or package is null, the
                // null-conditional chain yields null, the comparison is false and the command
                // stays disabled.
                return _deleteFileToPackageCommand
                    ?? (_deleteFileToPackageCommand = new AsyncRelayCommand<object>(
                        param => _uex.Invoke(DeleteFileToPackageCommandExecute, param),
                        f => _data?.Package?.OpenMode == OpenModeEnum.package));
            }
        }
        #endregion

        #region EditFileToPackageCommand
        private AsyncRelayCommand<object>? _editFileToPackageCommand
;
        public AsyncRelayCommand<object> EditFileToPackageCommand
        {
            get
            {
                return _editFileToPackageCommand
                    ?? (_editFileToPackageCommand = new AsyncRelayCommand<object>(
                        param => _uex.Invoke(EditFileToPackageCommandExecute, param),
                        f => _data?.Package?.OpenMode == OpenModeEnum.package));
            }
        }

        /// <summary>
        /// The parameter is expected to be a FileItem; any other value reaches Init as null.
        /// </summary>
        private async Task EditFileToPackageCommandExecute(object param)
        {
            UIDialogs.PackageFileDlg.PackageFileControlViewModel vm = new();
            vm.Init(param as FileItem);
            vm.WindowTitle = "Редактирование файла";
            await SingletonDialogService.ShowDialogWindow<PackageFileDlg.PackageFileControlViewModel>(_mvm, vm);
        }
        #endregion

        #region AddFileToPackageCommand
        private AsyncRelayCommand? _addFileToPackageCommand;
        public AsyncRelayCommand AddFileToPackageCommand
        {
            get
            {
                return _addFileToPackageCommand
                    ?? (_addFileToPackageCommand = new AsyncRelayCommand(
                        () => _uex.Invoke(AddFileToPackageCommandExecute),
                        () => this.Package != null && _data?.Package?.OpenMode == OpenModeEnum.package));
            }
        }

        /// <summary>
        /// Uses the same dialog view model as editing but passes null instead of an existing
        /// FileItem.
        /// </summary>
        private async Task AddFileToPackageCommandExecute()
        {
            UIDialogs.PackageFileDlg.PackageFileControlViewModel vm = new();
            vm.Init(null);
            vm.WindowTitle = "Добавление файлов";
            await SingletonDialogService.ShowDialogWindow<PackageFileDlg.PackageFileControlViewModel>(_mvm, vm);
        }
        #endregion

        /// <summary>
        /// A null or non-FileItem parameter skips the prompt; the attachment is removed by its name
        /// only after the user confirms.
        /// </summary>
        private async Task DeleteFileToPackageCommandExecute(object param)
        {
            FileItem? fileDel = param as FileItem;
            if (fileDel != null)
            {
                bool isOk = await SingletonDialogService.AskUser("Вы уверены что хотите удалить прикрепленный файл?");
                if (isOk) _pkg.DeleteAttachment(fileDel.Name);
            }
            _data.Package.IsChanged = true;
        }

    }
}
