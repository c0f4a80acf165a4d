/*
 * Backs a dialog that creates a new period in the current package or edits an existing one. Init
 * decides the mode: a null argument means a new period, and otherwise the period's fields are
 * copied into the bindable properties. The date properties feed the column indexer and Error, and
 * the add command is enabled only while Error is blank. On confirmation, the period is checked
 * against the package's periods and its current and additional periods. It is then either added
 * through the package's period manager or written back into the edited instance, a tree message is
 * sent, the package is marked changed, and the dialog closes.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;

namespace XbrlConverter.App.UIDialogs.PackagePeriodDlg
{
    public partial class PackagePeriodContolViewModel : XbrlConverterBaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// The toolkit's source generator turns this field into a WindowTitle property that raises
        /// change notification.
        /// </summary>
        [ObservableProperty]
        private string windowTitle;

        /// <summary>
        /// The getter always returns the fixed key, so a value passed to the setter reaches only
        /// the base class and is never read back here.
        /// </summary>
        public override string HelpKey
        {
            get { return "#_Toc8653352"; }
            set
            {
                base.HelpKey = value;
            }
        }

        /// <summary>
        /// Set only through Init; true when no period was supplied for editing.
        /// </summary>
        private bool _isNew;

        /// <summary>
        /// The period instance being edited; it is null in new mode and is compared by reference
        /// during duplicate checks.
        /// </summary>
        private ContextPeriod _periodEdit;

        public PackagePeriodContolViewModel()     {        }

        /// <summary>
        /// Call this before showing the dialog. IsNew is assigned first, and the PeriodEdit setter
        /// then fills the bound fields only when a period is given.
        /// </summary>
        public void Init(
            ContextPeriod periodEdit )
        {
            IsNew = (periodEdit == null);
            PeriodEdit = periodEdit;
        }

        private Action _rejectAction;

        private Action<ContextPeriod> _successAction;

        private AsyncRelayCommand _addPeriodToPackageCommand;
        private AsyncRelayCommand _cancelPeriodToPackageCommand;

        private AsyncRelayCommand _selectFileXbrl;

        public PackageModel Package { get { return _data.Package; } }

        private DateTime? _startDate;

        /// <summary>
        /// Setting either date re-notifies both dates and Error, because the end-date rule compares
        /// the two, and a change to one can create or clear the other's error.
        /// </summary>
        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                _startDate = value;
                OnPropertyChanged( nameof( StartDate ) );
                OnPropertyChanged( nameof( EndDate ) );
                OnPropertyChanged( nameof( Error ) );
            }
        }

        private DateTime? _endDate;

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                OnPropertyChanged( nameof( EndDate ) );
                OnPropertyChanged( nameof( StartDate ) );
                OnPropertyChanged( nameof( Error ) );
            }
        }

        private string _name;

        /// <summary>
        /// Name has no rule in the indexer, so raising Error here only refreshes the summary.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged( nameof( Name ) );
                OnPropertyChanged( nameof( Error ) );
            }
        }

        private string _xbrlFileName;
        public string XbrlFileName
        {
            get { return _xbrlFileName; }
            set
            {
                _xbrlFileName = value;
                OnPropertyChanged( nameof( XbrlFileName ) );
                OnPropertyChanged( nameof( Error ) );
            }
        }

        public Action RejectAction
        {
            get { return _rejectAction; }
            set
            {
                _rejectAction = value;
                OnPropertyChanged( nameof( RejectAction ) );
            }
        }

        public Action<ContextPeriod> SuccessAction
        {
            get { return _successAction; }
            set
            {
                _successAction = value;
                OnPropertyChanged( nameof( SuccessAction ) );
            }
        }

        public bool IsNew
        {
            get { return _isNew; }
            private set { _isNew = value; }
        }

        /// <summary>
        /// When a period is assigned, its values go through the public setters, so bindings and
        /// Error are notified for each copied field; assigning null leaves the existing fields
        /// untouched.
        /// </summary>
        public ContextPeriod PeriodEdit
        {
            get { return _periodEdit; }
            private set
            {
                _periodEdit = value;

                if( _periodEdit != null )
                {
                    StartDate = _periodEdit.StartDate;
                    Name = _periodEdit.Name;
                    EndDate = _periodEdit.EndDate;
                    XbrlFileName = _periodEdit.XbrlFileName;
                }
            }
        }

        /// <summary>
        /// Each command is created lazily and cached, and it runs its execute method through _uex.
        /// The add command's can-execute requires Error to be null or whitespace, which means both
        /// dates are present and the start is not after the end.
        /// </summary>
        public AsyncRelayCommand AddPeriodToPackageCommand => _addPeriodToPackageCommand ??= new AsyncRelayCommand(
            () => _uex.Invoke( AddPeriodToPackageCommandExecute ),
            () => string.IsNullOrWhiteSpace( Error ) );

        public AsyncRelayCommand SelectFileXbrl => _selectFileXbrl ??= new AsyncRelayCommand(
            () => _uex.Invoke( SelectFileXbrlExecute ) );

        public AsyncRelayCommand CancelPeriodToPackageCommand => _cancelPeriodToPackageCommand ??= new AsyncRelayCommand(
            () => _uex.Invoke( CancelPeriodToPackageCommandExecute ) );

        /// <summary>
        /// Overwrites XbrlFileName with whatever the file-open dialog returns, which also refreshes
        /// Error through the setter.
        /// </summary>
        private async Task SelectFileXbrlExecute()
        {
            XbrlFileName = await SingletonDialogService.FileOpen( "", "", false );
        }

        /// <summary>
        /// If Package is null, nothing happens and the dialog stays open. Each failed check shows
        /// an error and returns early, also leaving the dialog open for correction.
        /// </summary>
        private async Task AddPeriodToPackageCommandExecute()
        {
            try
            {
                var package = Package;

                if( package != null )
                {
                    ContextPeriod period = null;

                    // In new mode, a name clash is checked only for non-empty names, so several
                    // periods may share an empty name.
                    if( IsNew )
                    {
                        // new period

                        if( ( !string.IsNullOrEmpty( Name ) ) && ( package.ContextPeriods.Any( p => ( p.Name == Name ) ) ) )
                        {
                            await SingletonDialogService.ShowError( "Период с таким именем уже существует." );
                            return;
                        }

                        // Two periods count as duplicates only when both the start and end dates
                        // match; sharing one boundary is allowed.
                        foreach( ContextPeriod period_item in package.ContextPeriods )
                        {
                            if( ( period_item.StartDate == StartDate ) && ( period_item.EndDate == EndDate ) )
                            {
                                await SingletonDialogService.ShowError( "Период с таким датами начала и конца уже существует." );
                                return;
                            }
                        }

                        if( ( package.CurrentContextPeriod.EndDate == EndDate ) && ( package.CurrentContextPeriod.StartDate == StartDate ) )
                        {
                            await SingletonDialogService.ShowError( "Период совпадает по датам с основным или дополнительным периодом пакета." );
                            return;
                        }
                        // The additional period is checked only when the package says one is
                        // needed.
                        if( ( package.IsAdditionalPeriodNeeded ) && ( package.CurrentAdditionalContextPeriod.StartDate == StartDate ) && ( package.CurrentAdditionalContextPeriod.EndDate == EndDate ) )
                        {
                            await SingletonDialogService.ShowError( "Период совпадает по датам с основным или дополнительным периодом пакета." );
                            return;
                        }

                        // The dates are read with .Value, which relies on the can-execute
                        // validation having required both. A null here would throw and end up in
                        // the catch below.
                        period = new ContextPeriod() {
                                        StartDate = StartDate.Value,
                                        EndDate = EndDate.Value,
                                        Name = Name,
                                        XbrlFileName = XbrlFileName 
                        };

                        package.ContextPeriodsManager.AddContextPeriod( period );
                        WeakReferenceMessenger.Default.Send( new TreePeriodCreatedMessage() );
                    }

                    // In edit mode, the same checks run but skip the edited instance by reference,
                    // so keeping its own name or dates does not count as a clash.
                    if( !IsNew )
                    {
                        // edit period

                        if( ( !string.IsNullOrEmpty( Name ) ) && ( package.ContextPeriods.Any( p => ( ( p.Name == Name ) && ( !ReferenceEquals( p, PeriodEdit ) ) ) ) ) )
                        {
                            await SingletonDialogService.ShowError( "Период с таким именем уже существует." );
                            return;
                        }

                        foreach( var period_item in package.ContextPeriods )
                        {
                            if( ( period_item.StartDate == StartDate ) && ( period_item.EndDate == EndDate ) && ( !ReferenceEquals( period_item, PeriodEdit ) ) )
                            {
                                await SingletonDialogService.ShowError( "Период с таким датами начала и конца уже существует." );
                                return;
                            }
                        }

                        // The clash with the package's current or additional period is checked
                        // only when the dates actually changed. An edited period whose unchanged
                        // dates already match one of them is still accepted.
                        if( ( PeriodEdit.StartDate != StartDate ) || ( PeriodEdit.EndDate != EndDate ) )
                        {
                            if( ( package.CurrentContextPeriod.EndDate == EndDate ) && ( package.CurrentContextPeriod.StartDate == StartDate ) )
                            {
                                await SingletonDialogService.ShowError( "Период совпадает по датам с основным или дополнительным периодом пакета." );
                                return;
                            }
                            if( ( package.IsAdditionalPeriodNeeded ) && ( package.CurrentAdditionalContextPeriod.StartDate == StartDate ) && ( package.CurrentAdditionalContextPeriod.EndDate == EndDate ) )
                            {
                                await SingletonDialogService.ShowError( "Период совпадает по датам с основным или дополнительным периодом пакета." );
                                return;
                            }
                        }

                        // The temporary period only carries the new values. The edited instance
                        // itself is updated in place, so references held elsewhere see the change.
                        period = new ContextPeriod()
                        {
                            StartDate = StartDate.Value,
                            EndDate = EndDate.Value,
                            Name = Name,
                            XbrlFileName = XbrlFileName
                        };

                        // Dates are written back only if they differ, while the name and file name
                        // are always overwritten.
                        if( ( PeriodEdit.StartDate != StartDate ) || ( PeriodEdit.EndDate != EndDate ) )
                        {
                            PeriodEdit.StartDate = period.StartDate;
                            PeriodEdit.EndDate = period.EndDate;
                        }
                        PeriodEdit.Name = period.Name;
                        PeriodEdit.XbrlFileName = period.XbrlFileName;

                        WeakReferenceMessenger.Default.Send( new TreePeriodChangedMessage() );
                    }

                    // The package is flagged as changed in both modes, after the tree has been
                    // notified and before the dialog closes.
                    _data.Package.IsChanged = true;

                    CloseDialog();
                }
            }
            catch( Exception exception )
            {
                // Exceptions are logged with their message only and are not rethrown, so the
                // dialog stays open after a failure.
                _logger.Error( $"Ошибка в процессе добавления (в пакет)/редактирования предыдущего периода. {exception.Message}" );
            }
        }

        /// <summary>
        /// Cancelling discards edits, because the bound fields were copies and PeriodEdit is
        /// untouched.
        /// </summary>
        private async Task CancelPeriodToPackageCommandExecute()
        {
            try
            {
                CloseDialog();
            }
            catch( Exception exception )
            {
                _logger.Error( $"Ошибка в процессе отмены добавления (в пакет)/редактирования предыдущего периода. {exception.Message}" );
            }
        }

        /// <summary>
        /// Returns one message for the named column, or an empty string when it is valid or the
        /// column has no rule. For example, "EndDate" with a start on the 10th and an end on the
        /// 5th yields the order message.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                if( columnName == "StartDate" )
                {
                    if( ( !StartDate.HasValue ) || ( !StartDate.HasValue ) )
                        return "Дата начала периода не заполнена.";
                }
                else if( columnName == "EndDate" )
                {
                    if( ( !EndDate.HasValue ) || ( !EndDate.HasValue ) )
                        return "Дата окончания периода не заполнена.";

                    // The order check runs only once both dates exist, so a missing start is
                    // reported under StartDate rather than here.
                    if( ( StartDate.HasValue ) && ( StartDate.HasValue ) )
                    {
                        if( StartDate > EndDate.Value )
                            return "Дата окончания не должна быть меньше начальной даты";
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Aggregates the indexer results for StartDate, EndDate and Name, joining non-empty ones
        /// with newlines, and returns null rather than an empty string when all pass. For example,
        /// with both dates empty, the result is the two "not filled" messages on separate lines.
        /// </summary>
        public string Error
        {
            get
            {
                var startDateResult = this["StartDate"];
                var endDateResult = this["EndDate"];
                var nameResult = this["Name"];

                string result = startDateResult;
                if( !string.IsNullOrEmpty( endDateResult ) )
                {
                    if( !string.IsNullOrEmpty( result ) )
                        result += "\n";
                    result += endDateResult;
                }

                if( !string.IsNullOrEmpty( nameResult ) )
                {
                    if( !string.IsNullOrEmpty( result ) )
                        result += "\n";
                    result += nameResult;
                }

                // A null result is what lets the add command's whitespace check pass.
                if( !string.IsNullOrEmpty( result ) )
                    return result;

                return null;
            }
        }
    }
}
