/*
 * Base view model for the app's dialog windows, combining property validation, command refresh and
 * custom window chrome. Every PropertyChanged event, including those from derived or generated
 * properties, runs the indexer-based validation and then re-raises CanExecuteChanged on the
 * commands gathered once by reflection in the constructor. Validation results live in _errorLookup
 * and reach bindings through INotifyDataErrorInfo. WindowState and the Show*Button flags drive
 * which header buttons appear, and the header commands change the state, drag the window or close
 * it via RequestClose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HanumanInstitute.MvvmDialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using XbrlConverter.App.Messages;
using XbrlConverter.Services;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Input;

namespace XbrlConverter.App.ViewModels
{
    public partial class XbrlConverterBaseViewModel : ObservableRecipient, IDisposable, INotifyDataErrorInfo, IModalDialogViewModel, HanumanInstitute.MvvmDialogs.ICloseable, IViewLoaded, IContentCoverVisible
    {
        /// <summary>
        /// Services are resolved from Ioc.Default by field initializers, so they are read once per
        /// instance before the constructor body runs; GetService yields null for any service type
        /// that is not registered.
        /// </summary>
        protected IConfigurationService _config = Ioc.Default.GetService<IConfigurationService>();
        protected XbrlConverter.Services.IDialogService _dIalog = Ioc.Default.GetService<XbrlConverter.Services.IDialogService>();
        protected IDispatcherService _dispatcher = Ioc.Default.GetService<IDispatcherService>();
        protected ILogService _log = Ioc.Default.GetService<ILogService>();
        protected IDataService _data = Ioc.Default.GetService<IDataService>();
        protected IContextHelpService _help = Ioc.Default.GetService<IContextHelpService>();
        protected IPathService _path = Ioc.Default.GetService<IPathService>();
        protected IExcelService _excel = Ioc.Default.GetService<IExcelService>();
        protected IPackageService _pkg = Ioc.Default.GetService<IPackageService>();
        protected IUnhandledExeptionsService _uex = Ioc.Default.GetService<IUnhandledExeptionsService>();

        /// <summary>
        /// Filled once by GetAllRelayCommands in the constructor; commands created afterwards are
        /// never added, so they are not refreshed by NotifyCanExecuteChanged.
        /// </summary>
        private List<AsyncRelayCommand> relayAsyncCommands;
        private List<RelayCommand> relayCommand;

        /// <summary>
        /// Maps a property name to its error list, which holds at most one message; a key is
        /// present only while that property has an error.
        /// </summary>
        private Dictionary<string, List<string>> _errorLookup = new();

        private AsyncRelayCommand helpWindowCommand;

        /// <summary>
        /// Starts maximized, so when the maximize/restore buttons are enabled the restore button
        /// shows first.
        /// </summary>
        private WindowState windowState = WindowState.Maximized;

        private bool showHelpWindowButton = true;

        private bool showMinimizeWindowButton;
        private bool showMaximizeRestoreWindowButtons;
        private bool showCloseWindowButton;
        private AsyncRelayCommand minimizeWindowCommand;
        private AsyncRelayCommand maximizeWindowCommand;
        private AsyncRelayCommand restoreWindowCommand;
        private AsyncRelayCommand closeWindowCommand;
        private AsyncRelayCommand<PointerPressedEventArgs> windowHeaderPointerDownCommand;
        private AsyncRelayCommand<TappedEventArgs> windowHeaderPointerDoubleClickCommand;

        public XbrlConverterBaseViewModel()
        {
            // The handler is attached before the commands are collected and before activation, so
            // even property changes raised during activation already go through validation and
            // command refresh.
            PropertyChanged += XBRLConverterBaseViewModel_PropertyChanged;
            GetAllRelayCommands();
            // Setting IsActive to true makes ObservableRecipient call OnActivated, which registers
            // this instance with the messenger.
            IsActive = true;
        }

        protected override void OnActivated()
        {
            // RegisterAll subscribes every IRecipient<T> interface this instance implements; the
            // registration stays until Dispose calls UnregisterAll.
            WeakReferenceMessenger.Default.RegisterAll(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, 
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            WeakReferenceMessenger.Default.UnregisterAll(this);
        }

        private void XBRLConverterBaseViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Validation runs first, so a command's CanExecute re-evaluated afterwards can already
            // see the updated HasErrors.
            ValidateProperty(e?.PropertyName);
            NotifyCanExecuteChanged(sender, e);
        }

        public bool? DialogResult { get; set; }

        public event EventHandler RequestClose;

        public void CloseDialog(bool? dialogResult = null, EventArgs e = null)
        {
            DialogResult = dialogResult;
            RequestClose?.Invoke(this, e ?? EventArgs.Empty);
        }

        public virtual void OnLoaded()
        {
        }

        public virtual void ValidateProperty(string propertyName)
        {
            // The indexer returns the current message for the property; an empty string means
            // valid.
            var errorMsg = this[propertyName];

            if (!string.IsNullOrEmpty(errorMsg))
            {
                SetError(propertyName, errorMsg);
            }
            else
            {
                // An existing entry is cleared only when present, so properties that never failed
                // raise no ErrorsChanged.
                if (_errorLookup.TryGetValue(propertyName, out _))
                {
                    SetError(propertyName, null);
                }
            }
        }

        // Zweite Aufgabe: das Binden von Properties (von Control.IsVisible) an NotifyDataErrorInfo (in der ViewModel Instanz als Property z.B. IsTxB_name_Visible).
        public virtual string this[string columnName]
        {
            // By default no property ever reports an error; derived view models override this
            // indexer to return a message per property name.
            get { return ""; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public void SetError(string propertyName, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                // Clearing raises ErrorsChanged only when an entry was actually removed.
                bool removed = _errorLookup.Remove(propertyName);
                if (removed)
                {
                    OnErrorsChanged(propertyName);
                }
            }
            else
            {
                if (_errorLookup.TryGetValue(propertyName, out var currentError))
                {
                    // The list is reused and its content replaced, so a property keeps a single
                    // message; ErrorsChanged is raised on every non-empty set, even when the
                    // message is unchanged.
                    currentError.Clear();
                    currentError.Add(error);
                }
                else
                {
                    var newError = new List<string> { error };
                    _errorLookup.Add(propertyName, newError);
                }
                OnErrorsChanged(propertyName);
            }
        }
        public virtual bool HasErrors
        {
            get
            {
                // True while at least one property has an entry in _errorLookup.
                return _errorLookup.Count > 0;
            }
        }

        public virtual IEnumerable GetErrors(string propertyName)
        {
            // A null or unknown name yields an empty sequence, so no entity-level errors are ever
            // reported.
            if (propertyName != null && _errorLookup.TryGetValue(propertyName, out var error))
            {
                return error;
            }
            else
            {
                return Array.Empty<object>();
            }
        }


        // Dritte Aufgabe: das Ausführen von ICommands: Aktualisieren des CanExecute wenn eine Property geändert wird.
        /// <summary>
        /// Tell all commands to re-evaluate CanExecute
        /// </summary>
        public virtual void NotifyCanExecuteChanged(string propertyName = "")
        {
            NotifyCanExecuteChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sender and event args are ignored; every collected command is refreshed on any property
        /// change, with each list walked inside _dispatcher.Invoke.
        /// </summary>
        public virtual void NotifyCanExecuteChanged(object sender, PropertyChangedEventArgs e)
        {
            _dispatcher.Invoke(() =>
                relayAsyncCommands?.ForEach(command =>
                {
                    command.NotifyCanExecuteChanged();
                })
            );
            _dispatcher.Invoke(() =>
            {
                // No null check is needed here because the constructor always assigns a list,
                // possibly empty.
                foreach (var c in relayCommand)
                {
                    c.NotifyCanExecuteChanged();
                }
            });
        }

        /// <summary>
        /// Sammelt alle Commands aus den Properties vom Typ AsyncRelayCommand und RelayCommand.
        /// </summary>
        private void GetAllRelayCommands()
        {
            // reflexive calls: RelayAsyncCommand
            relayAsyncCommands = GetType().GetProperties().Where(p =>
                p.PropertyType.Equals(typeof(AsyncRelayCommand)) ||
                p.PropertyType.Equals(typeof(IAsyncRelayCommand))).
                Select(p => p.GetValue(this)).
                Select(p => p as AsyncRelayCommand).
                Where(p => p != null).ToList();

            // reflexive calls: RelayCommand
            relayCommand = GetType().GetProperties().Where(p =>
                p.PropertyType.Equals(typeof(RelayCommand)) ||
                p.PropertyType.Equals(typeof(IRelayCommand))).
                Select(p => p.GetValue(this)).
                Select(p => p as RelayCommand).
                Where(p => p != null).ToList();
        }

        public virtual int WindowWidth { get; set; }
        public virtual int WindowHeight { get; set; }

        /// <summary>
        /// The two derived button flags depend on the state, hence the extra notifications.
        /// Example: with the buttons enabled and the state Maximized, ShowRestoreWindowButton is
        /// true and ShowMaximizeWindowButton false.
        /// </summary>
        public virtual WindowState WindowState
        {
            get { return windowState; }
            set
            {
                windowState = value;
                OnPropertyChanged(nameof(WindowState));
                OnPropertyChanged(nameof(ShowMaximizeWindowButton));
                OnPropertyChanged(nameof(ShowRestoreWindowButton));
            }
        }
        public virtual string HelpKey { get; set; }

        /// <summary>
        /// Gets the relay command that shows the context help.
        /// </summary>
        /// <value>
        /// The relay command that shows the context help.
        /// </value>
        public AsyncRelayCommand HelpWindowCommand
        {
            get
            {
                // Created on first access; the help call runs through _uex.Invoke rather than
                // directly.
                return helpWindowCommand ??= new AsyncRelayCommand(() => _uex.Invoke(helpWindow));
            }
        }

        protected virtual async Task helpWindow()
        {
            // Shows the help topic named by HelpKey; derived view models can override this to
            // change what the help command does.
            _help.ShowHelp(HelpKey);
        }

        public virtual bool ShowHelpWindowButton
        {
            get { return showHelpWindowButton; }
            set
            {
                showHelpWindowButton = value;
                OnPropertyChanged(nameof(ShowHelpWindowButton));
            }
        }

        public virtual bool ShowMinimizeWindowButton
        {
            get { return showMinimizeWindowButton; }
            set
            {
                showMinimizeWindowButton = value;
                OnPropertyChanged(nameof(ShowMinimizeWindowButton));
            }
        }

        public virtual bool ShowMaximizeRestoreWindowButtons
        {
            get { return showMaximizeRestoreWindowButtons; }
            set
            {
                showMaximizeRestoreWindowButtons = value;
                OnPropertyChanged(nameof(ShowMaximizeRestoreWindowButtons));
                // Enabling or disabling the pair changes both derived flags, so both are
                // re-announced.
                OnPropertyChanged(nameof(ShowMaximizeWindowButton));
                OnPropertyChanged(nameof(ShowRestoreWindowButton));
            }
        }

        public bool ShowMaximizeWindowButton => ShowMaximizeRestoreWindowButtons && WindowState != WindowState.Maximized;

        public bool ShowRestoreWindowButton => ShowMaximizeRestoreWindowButtons && WindowState == WindowState.Maximized;

        public virtual bool ShowCloseWindowButton
        {
            get { return showCloseWindowButton; }
            set
            {
                showCloseWindowButton = value;
                OnPropertyChanged(nameof(ShowCloseWindowButton));
            }
        }

        public AsyncRelayCommand MinimizeWindowCommand
        {
            get
            {
                return minimizeWindowCommand ??= new AsyncRelayCommand(minimizeWindow);
            }
        }

        private async Task minimizeWindow()
        {
            WindowState = WindowState.Minimized;
        }

        public AsyncRelayCommand MaximizeWindowCommand
        {
            get
            {
                return maximizeWindowCommand ??= new AsyncRelayCommand(maximizeWindow);
            }
        }

        protected virtual async Task maximizeWindow()
        {
            WindowState = WindowState.Maximized;
        }

        public AsyncRelayCommand RestoreWindowCommand
        {
            get
            {
                return restoreWindowCommand ??= new AsyncRelayCommand(restoreWindow);
            }
        }

        protected virtual async Task restoreWindow()
        {
            WindowState = WindowState.Normal;
        }

        public AsyncRelayCommand CloseWindowCommand
        {
            get
            {
                return closeWindowCommand ??= new AsyncRelayCommand(closeWindow);
            }
        }

        protected virtual async Task closeWindow()
        {
            // Closes with a null DialogResult, so the caller cannot tell this close from a cancel.
            CloseDialog();
        }

        public AsyncRelayCommand<PointerPressedEventArgs> WindowHeaderPointerDownCommand
        {
            get
            {
                return windowHeaderPointerDownCommand ??= new AsyncRelayCommand<PointerPressedEventArgs>(WindowHeaderPointerDown);
            }
        }
        private async Task WindowHeaderPointerDown(PointerPressedEventArgs e)
        {
            // Finds the Window that contains the header control and starts a move drag with this
            // press; if the source is not a Control or no Window ancestor exists, nothing happens.
            if (e.Source is Control ctrl)
            {
                var origWin = Utility.ParentOfType<Window>(ctrl);
                origWin?.BeginMoveDrag(e);
            }
        }

        public AsyncRelayCommand<TappedEventArgs> WindowHeaderPointerDoubleClickCommand
        {
            get
            {
                return windowHeaderPointerDoubleClickCommand ??= new AsyncRelayCommand<TappedEventArgs>(WindowHeaderPointerDoubleClick);
            }
        }
        private async Task WindowHeaderPointerDoubleClick(TappedEventArgs e)
        {
            // Double-click toggles only between Maximized and Normal and only when the
            // maximize/restore buttons are enabled; a Minimized state is left unchanged.
            if (ShowMaximizeRestoreWindowButtons)
            {
                if (WindowState == WindowState.Maximized) WindowState = WindowState.Normal;
                else if (WindowState == WindowState.Normal) WindowState = WindowState.Maximized;
            }
        }

        public bool IsOsPlatformWindows
        {
            // Queried on every read.
            get => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public bool IsOsPlatformLinux
        {
            get => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        /// <summary>
        /// Always true here; derived view models override it to return false.
        /// </summary>
        public virtual bool IsCustomTemplate { get => true; }

        /// <summary>
        /// The generated IsContentCoverVisible property raises PropertyChanged, which also triggers
        /// validation and command refresh through the constructor's handler.
        /// </summary>
        [ObservableProperty]
        private bool isContentCoverVisible;

        /// <summary>
        /// One static logger shared by this class and all derived view models, named with a fixed
        /// string rather than the runtime type.
        /// </summary>
        protected static log4net.ILog _logger = log4net.LogManager.GetLogger("XbrlConverterBaseViewModel");
    }
}
