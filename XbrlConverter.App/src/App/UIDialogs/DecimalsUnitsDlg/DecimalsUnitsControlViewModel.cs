/*
 * Backs the dialog that sets decimals for monetary, pure, shares and integer values plus a unit,
 * either for all roles or for the role currently chosen in the main window's table or tree view.
 * Construction, and each real switch of AllRolesMode, loads stored values through SetParameters
 * using a role key. OK runs ApplyChanges as a separate task, which picks the manager for the mode,
 * passes it the collected parameters, marks the package changed and broadcasts
 * DecimalsUnitsChangedMessage. The dialog closes with a true result only when that whole sequence
 * finished.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Instance;
using XbrlConverter.Model;
using XbrlConverter.Services;
using XbrlConverter.App.Messages;
using XbrlTaxonomyNet.Dimension;

namespace XbrlConverter.App.UIDialogs.DecimalsUnitsDlg;

public class DecimalsUnitsControlViewModel : XbrlConverterBaseViewModel
{
    /// <summary>
    /// Resolved from the shared service container when the view model is built; read for the edit
    /// mode, the current selection and the remembered all-roles flag.
    /// </summary>
    MainViewModel _mvm = Ioc.Default.GetRequiredService<MainViewModel>();
    private AsyncRelayCommand _okCommand;

    /// <summary>
    /// Set to true only as the last step of a successful ApplyChanges; OKPressed reads it to decide
    /// whether to close.
    /// </summary>
    private bool changesApplied;

    public override string HelpKey
    {
        // The getter always returns this fixed key; the setter passes the value to the base but
        // does not change what this getter returns.
        get => "#_Toc8653364";
        set => base.HelpKey = value;
    }
    string _busyContent = String.Empty;
    private AsyncRelayCommand _cancelCommand;
    private bool _isBusy;
    bool _allRolesMode = true;
    bool _selectedRoleMode;
    /// <summary>
    /// These field defaults (shares 0, monetary 2, pure 2, integer 0) are overwritten by
    /// SetParameters during construction.
    /// </summary>
    int _decimalsShares;
    int _decimalsMonetary = 2;
    int _decimalsPure = 2;
    int _decimalsInteger;
    List<Unit> _units;
    Unit _selectedUnit;

    public DecimalsUnitsControlViewModel()
    {
        // начальные установки
        SelectedUnit = _data.Package.DefaultUnit;
        // Role mode is chosen only when the main window is not remembering all-roles mode and has
        // a selection for its edit mode; otherwise AllRolesMode stays true, so SetParameters below
        // cannot reach its throw. Setting AllRolesMode to false already runs SetParameters through
        // its setter, so the call below loads the same role's values a second time.
        if (!_mvm.DecimalsUnitsAllRolesMode)
            if (_mvm.UserEditMode == UserEditModeEnum.Table && _mvm.SelectedTable != null ||
                _mvm.UserEditMode == UserEditModeEnum.Tree && _mvm.CurrentTreeHypercube != null)
            {
                AllRolesMode = false;
                SelectedRoleMode = true;
            }

        SetParameters();
    }
    public IDecimalsUnitsManager DecimalsUnitsManager { get; set; }
    /// <summary>
    /// OK runs through _uex.Invoke, while Cancel calls CancelPressed directly.
    /// </summary>
    public AsyncRelayCommand OKCommand => _okCommand ??
            (_okCommand = new AsyncRelayCommand(() => _uex.Invoke(OKPressed)));

    /// <summary>
    /// Contains no await; it only closes the dialog with a false result.
    /// </summary>
    async Task CancelPressed()
    {
        CloseDialog(false);
    }

    /// <summary>
    /// If ApplyChanges throws, the await rethrows here and CloseDialog is skipped, so the dialog
    /// stays open.
    /// </summary>
    async Task OKPressed()
    {
        await ApplyChanges();
        if (changesApplied)
        {
            CloseDialog(true);
        }
    }

    public AsyncRelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelPressed));

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }
    public string BusyContent
    {
        get => _busyContent;
        set
        {
            _busyContent = value;
            OnPropertyChanged(nameof(BusyContent));
        }
    }

    public bool AllRolesMode
    {
        get => _allRolesMode;
        set
        {
            // Only a real change updates the main window's remembered flag and reloads the fields;
            // the notification is raised even when the value is unchanged.
            bool oldValue = _allRolesMode;
            _allRolesMode = value;
            if (oldValue != value)
            {
                _mvm.DecimalsUnitsAllRolesMode = _allRolesMode;
                SetParameters();
            }
            OnPropertyChanged(nameof(AllRolesMode));
        }
    }

    public bool SelectedRoleMode
    {
        get => _selectedRoleMode;
        set
        {
            _selectedRoleMode = value;
            OnPropertyChanged(nameof(SelectedRoleMode));
        }
    }
    /// <summary>
    /// Tree mode checks the current hypercube; every other mode checks SelectedTable. No change
    /// notification is raised for this property.
    /// </summary>
    public bool IsSelectedRoleModeEnabled
    {
        get
        {
            if (_mvm.UserEditMode == UserEditModeEnum.Tree)
                return _mvm.CurrentTreeHypercube != null;
            else
                return _mvm.SelectedTable != null;
        }
    }
    public int DecimalsMonetary
    {
        get => _decimalsMonetary;
        set
        {
            _decimalsMonetary = value;
            OnPropertyChanged(nameof(DecimalsMonetary));
        }
    }
    public int DecimalsShares
    {
        get => _decimalsShares;
        set
        {
            _decimalsShares = value;
            OnPropertyChanged(nameof(DecimalsShares));
        }
    }
    public int DecimalsInteger
    {
        get => _decimalsInteger;
        set
        {
            _decimalsInteger = value;
            OnPropertyChanged(nameof(DecimalsInteger));
        }
    }
    public int DecimalsPure
    {
        get => _decimalsPure;
        set
        {
            _decimalsPure = value;
            OnPropertyChanged(nameof(DecimalsPure));
        }
    }
    public List<Unit> Units
    {
        // Built once, on first read, from all package units, dropping those whose Id equals "pure"
        // or "shares" (ordinal, case-sensitive); the setter replaces the cached list.
        get => _units ??
               (_units = _data.Package.AllUnits.Where(p => !p.Id.Equals("pure") && !p.Id.Equals("shares")).ToList());
        set
        {
            _units = value;
            OnPropertyChanged(nameof(Units));
        }
    }
    public Unit SelectedUnit
    {
        get => _selectedUnit;
        set
        {
            _selectedUnit = value;
            OnPropertyChanged(nameof(SelectedUnit));
        }
    }

    async Task ApplyChanges()
    {
        changesApplied = false;
        // The body runs as its own task, so IsBusy and BusyContent are set from it; awaiting the
        // returned task rethrows any exception from the body, which is how failures reach
        // OKPressed.
        await Task.Factory.StartNew(() =>
        {
            BusyContent = "Выполняется установка значений";
            IsBusy = true;

            try
            {
                IDecimalsUnitsManager decimalsUnitsManager =null;
                // Role key: "Default" in all-roles mode, the table's Role in table mode, and link
                // role + "#" + the hypercube's PI Qname in tree mode. SetParameters builds the
                // same keys when reading, so the two must stay in step.
                string role = "Default";
                if (AllRolesMode)
                {
                    decimalsUnitsManager = new DecimalsUnitsManagerAllRoles(_data);
                }
                else // для текущей роли
                {
                    if (_mvm.UserEditMode == UserEditModeEnum.Table)
                    {
                        if (_mvm.SelectedTable == null)
                        {
                            throw new Exception("Не выбрана роль");
                        }
                        role = _mvm.SelectedTable.Role;
                        decimalsUnitsManager = new DecimalsUnitsManagerTableRole(_data, _log, SingletonDialogService, _dispatcher,
                            new DummyCellSyncService(), _mvm.Tables);
                    }
                    else if (_mvm.UserEditMode == UserEditModeEnum.Tree)
                    {
                        if (_mvm.CurrentTreeHypercube == null)
                        {
                            throw new Exception("Не выбрана роль в дереве");
                        }

                        role = _mvm.CurrentTreeHypercube.Hypercube.Hypercube.Link.Role +
                               "#" + _mvm.CurrentTreeHypercube.Hypercube.PI.Qname;
                            
                        decimalsUnitsManager = new DecimalsUnitsManagerTreeRole(_data,_mvm.CurrentTreeHypercube);
                    }
                    else
                    {
                        throw new Exception("Некорректный режим вызова");
                    }
                }

                DecimalsUnitsParameters par = new();
                par.Role = role;
                par.DecimalsMonetary = DecimalsMonetary;
                par.DecimalsPure = DecimalsPure;
                par.DecimalsShares = DecimalsShares;
                par.DecimalsInteger = DecimalsInteger;
                par.Unit = SelectedUnit;
                // Adding the unit to the package goes through the dispatcher, unlike the rest of
                // the body, and happens before the manager applies the parameters.
                _dispatcher.Invoke(() => _data.Package.AddUnit(par.Unit));
                decimalsUnitsManager.ChangeDecimalsAndUnit(par);
                _mvm.CollapseAllNodes();
                _data.Package.IsChanged = true;
                _mvm.NotifyCanExecuteChanged();
                // Reached only when every step above succeeded, so the message is sent only after
                // a full apply.
                changesApplied = true;
                WeakReferenceMessenger.Default.Send(new DecimalsUnitsChangedMessage());

            }
            catch (Exception e)
            {
                // The error is logged with its exception and then rethrown, so the awaited task
                // faults and the dialog stays open; finally clears IsBusy in both cases.
                _log.Write(e.Message, LogLevelEnum.Error, e);
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        });
    }

    /// <summary>
    /// Copies stored parameters for the key of the current mode into the bound properties; for
    /// example, all-roles mode reads key "Default". In role mode with no selection for the edit
    /// mode it throws.
    /// </summary>
    public void SetParameters()
    {
        DecimalsUnitsParameters parameters = null;
        if (AllRolesMode)
        {
             parameters = _data.Package.GetDecimalsUnitsParameters("Default");
        }
        else
        {
            if (_mvm.UserEditMode == UserEditModeEnum.Table && _mvm.SelectedTable != null)
            {
                 parameters = _data.Package.GetDecimalsUnitsParameters(_mvm
                    .SelectedTable.Role);
            }
            else if (_mvm.UserEditMode == UserEditModeEnum.Tree && _mvm.CurrentTreeHypercube != null)
            {
                parameters = _data.Package.GetDecimalsUnitsParameters(_mvm
                    .CurrentTreeHypercube.Hypercube.Hypercube.Link.Role + "#" + _mvm.CurrentTreeHypercube.Hypercube.PI.Qname);
            }
            else
            {
                throw new Exception("Некорректный режим вызова для текущей роли");
            }
        }
        DecimalsInteger = parameters.DecimalsInteger;
        DecimalsMonetary = parameters.DecimalsMonetary;
        DecimalsPure = parameters.DecimalsPure;
        DecimalsShares = parameters.DecimalsShares;
        // Replaces the package default unit that the constructor set first.
        SelectedUnit = parameters.Unit;
    }
}
