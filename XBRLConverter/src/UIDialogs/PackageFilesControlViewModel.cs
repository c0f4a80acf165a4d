/*
 * Lists the files of the loaded package and offers commands to add, edit and delete them. Mediator
 * notifications keep Files in step with the package: it is cleared when the package is set to null
 * and rebound to the package's own Files collection when a package loads, so the view shows that
 * same collection instance. Add and edit open the same PackageFileControl dialog, initialise its
 * view model with null or the chosen FileItem, set the title and show it modally. Delete asks for
 * confirmation before removing the attachment by file name. Each command is created on first
 * access and cached in its backing field.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using XBRLConverter.Services;
using XBRLConverter.Model;
using XBRLConverter.Instance;
using CommonServiceLocator;
using XBRLConverter.ViewModel;
using XBRLConverter.Infrastructure;

namespace XBRLConverter.UIDialogs
{
    public class PackageFilesControlViewModel : XBRLConverterBaseViewModel, IDlgControlViewModel
    {
        ObservableCollection<FileItem> _files;
      
        /// <summary>
        /// Only the two package messages are handled here; every other message type leaves Files as
        /// it is.
        /// </summary>
        override public void ProcessMediatorNotifications(MessageType messageType, object messageData)
        {
            switch (messageType)
            {
                case MessageType.PackageSetNull:
                    Files = null;
                    break;
                case MessageType.PackageLoaded:
                    // Assigns the package's own collection rather than a copy, so items added to
                    // or removed from the package appear in the bound view without another
                    // notification.
                    Files = _data.Package.Files;
                    break;
            }
        }
        public PackageModel Package
        {
            get { return _data.Package; }
        }
        public ObservableCollection<FileItem> Files
        {
            get { return _files; }
            // Raises the change notification on every assignment, even when the same collection is
            // set again.
            set
            {
                _files = value;
                RaisePropertyChanged("Files");
            }
        }
        
        private RelayCommand<object> _deleteFileToPackageCommand;
        /// <summary>
        /// The command parameter comes from the view and is expected to be the FileItem to delete.
        /// </summary>
        public ICommand DeleteFileToPackageCommand => _deleteFileToPackageCommand ?? (_deleteFileToPackageCommand = new RelayCommand<object>(DeleteFileToPackageCommandExecute));

        private RelayCommand<object> _editFileToPackageCommand;
        public ICommand EditFileToPackageCommand => _editFileToPackageCommand ?? (_editFileToPackageCommand = new RelayCommand<object>(EditFileToPackageCommandExecute));

        private RelayCommand _addFileToPackageCommand;
        /// <summary>
        /// The can-execute predicate disables adding while no package is loaded.
        /// </summary>
        public ICommand AddFileToPackageCommand => _addFileToPackageCommand ?? (_addFileToPackageCommand = new RelayCommand(AddFileToPackageCommandExecute, () => Package != null));
       
        /// <summary>
        /// If param is not a FileItem, the as-cast gives null and Init receives the same value the
        /// add path passes.
        /// </summary>
        void EditFileToPackageCommandExecute(object param)
        {
            IUIWindow dlg = this._dialog.CreateDialogWindow<PackageFileControl>();
            UIWindowWithHelp windowWithHelp = dlg as UIWindowWithHelp;
            // Only a UIWindowWithHelp is handled; for any other window type the dialog is neither
            // initialised nor shown.
            if (windowWithHelp != null)
            {
                // Requires the window content to be a PackageFileControl whose DataContext is a
                // PackageFileControlViewModel; otherwise these casts yield null and the Init call
                // throws.
                PackageFileControl packageFileControl = windowWithHelp.Window.Content as PackageFileControl;
                PackageFileControlViewModel packageFileViewModel = packageFileControl.DataContext as PackageFileControlViewModel;
                packageFileViewModel.Init(param as FileItem);
                windowWithHelp.Window.Title = "Редактирование файла";
                // Shown only after Init and the title are set, so the dialog opens with its state
                // already prepared.
                this._dialog.ShowDialogWindow(dlg);
            }
           
        }

        /// <summary>
        /// Resolved once when this view model is constructed; it is null if the registered main
        /// view model is not a MainViewModel.
        /// </summary>
        protected MainViewModel _mvm = ServiceLocator.Current.GetInstance<IMainViewModel>() as MainViewModel;
        void AddFileToPackageCommandExecute()
        {
            IUIWindow dlg = this._dialog.CreateDialogWindow<PackageFileControl>();
            UIWindowWithHelp windowWithHelp = dlg as UIWindowWithHelp;
            if (windowWithHelp != null)
            {
                PackageFileControl packageFileControl = windowWithHelp.Window.Content as PackageFileControl;
                PackageFileControlViewModel packageFileViewModel = packageFileControl.DataContext as PackageFileControlViewModel;
                // Passing null here, where the edit path passes the selected FileItem, is the only
                // difference between the two paths apart from the title.
                packageFileViewModel.Init(null);
                windowWithHelp.Window.Title = "Добавление файла";

                this._dialog.ShowDialogWindow(dlg);
            }
        }
       

        /// <summary>
        /// A parameter that is not a FileItem skips the removal step.
        /// </summary>
        void DeleteFileToPackageCommandExecute(object param)
        {
            FileItem file = param as FileItem; 
            if (file != null)
            {
                // The attachment is removed only after the user confirms, and it is identified by
                // the file's Name.
                if (this._dialog.AskUser("Вы уверены что хотите удалить прикрепленный файл?"))
                 _pkg.DeleteAttachment(file.Name); // Delete file from package               
            }
            _data.Package.IsChanged = true;
        }
     
       

        #region IDlgControlViewModel
        /// <summary>
        /// Set by the hosting dialog; nothing in this class invokes them.
        /// </summary>
        public Action OKAction { get; set; }
        public Action CancelAction { get; set; }
        #endregion //IDlgControlViewModel

        void AddEditFileToPackageCommandExecute(object param)
        {
            FileItem file = param as FileItem;
           if (param == null)
            {
                if (Package!=null && Package.Files != null)
                {
                    string path = (string)param;
                    file = Package.Files.FirstOrDefault(x => x.Name == path); // Find file to edit
                }
            }
        }
    }
}
