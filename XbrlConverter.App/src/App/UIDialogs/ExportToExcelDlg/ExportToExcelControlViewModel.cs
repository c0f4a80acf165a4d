/*
 * Drives a dialog that exports the loaded XBRL data to Excel in one of three modes:
 * definition-tree roles, tables, or disclosure forms. The constructor computes the folder path
 * limit and builds a selectable list for each mode; each list's wrappers are tied to their own
 * selection collection. Changes to those collections drive the tri-state select-all boxes and, for
 * forms, their compatibility and the open axis. The string indexer validates folder paths and sets
 * the per-mode error flags that HasErrors and the OK command read. OK runs ExportToExcel, which
 * checks the path and folder and then runs the active mode's writer in a loop that asks the user
 * about existing or locked files. The dialog closes with true only when changesApplied is set.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using CommunityToolkit.Mvvm.Input;
using Microsoft.VisualBasic;
using NPOI.POIFS.Crypt;
using NPOI.SS.Formula.PTG;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using XbrlConverter.App.Helpers;
using XbrlConverter.App.Model.Forms;
using XbrlConverter.App.UIDialogs.SelectItemsDlg;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Export;
using XbrlConverter.Model;
using XbrlConverter.Model.Form.Xlsx;
using XbrlConverter.Model.Forms.Xlsx;
using XbrlConverter.Model.Tree;
using XbrlConverter.Model.Xlsx;

namespace XbrlConverter.App.UIDialogs.ExportToExcelDlg;

public class ExportToExcelControlViewModel : XbrlConverterBaseViewModel, IDataErrorInfo
{
    #region Fields

    /// <summary>
    /// Supplies the currently selected table and tree role used for preselection, and the table
    /// list from which disclosure forms are built.
    /// </summary>
    MainViewModel _mainViewModel;
    bool _multipleFiles;
    /// <summary>
    /// Starts true, so the forms list opens in per-form mode, matching FormValues = FormRoles in
    /// PopulateTables.
    /// </summary>
    bool _formsMultipleFiles = true;
    bool _exportWithDataOnly;
    bool _treeIsActive;
    /// <summary>
    /// Table mode is active at first. The three *IsActive flags are independent, so where more than
    /// one is true, each check below picks a mode by its own priority order.
    /// </summary>
    bool _tableIsActive = true;
    bool _formsIsActive;
    bool _formsIsVisible = true;
    bool _isBusy;
    string _busyContent = "";
    ObservableCollection<ExcelPrDefRole> _selectedTreeItems;
    ObservableCollection<XbrlReportRole> _selectedTableItems;
    ObservableCollection<DisclosureForm> _selectedFormItems;
    ObservableCollection<SelectableWrapper<Export.ExcelPrDefRole>> _treeRoles;
    ObservableCollection<SelectableWrapper<XbrlReportRole>> _tableRoles;
    /// <summary>
    /// Backing values for the tri-state select-all boxes: true means all, false means none, null
    /// means some. Only definite values are pushed onto the wrappers.
    /// </summary>
    public Nullable<bool> isAllTableSelected = false;
    public Nullable<bool> isAllTreeSelected = false;
    public Nullable<bool> isAllFormSelected = false;
    bool _useFormat = true;
    string _exportFolderPathTree = string.Empty;
    ObservableCollection<SelectableWrapper<DisclosureForm>> _formRoles;
    /// <summary>
    /// Permission handed to the table and forms writers. It is reset to false at the start of each
    /// such export and raised only after the user agrees to overwrite or retry.
    /// </summary>
    bool allowOverWriteFiles;
    /// <summary>
    /// The table and forms branches assign a fresh source here at the start of each run and pass it
    /// to their writer builders.
    /// </summary>
    public CancellationTokenSource TokenSourceForExportToExcel { get; set; } = new CancellationTokenSource();

    #endregion

    public override string HelpKey
    {
        // The getter returns the fixed help anchor whatever the setter passed to the base.
        get => "#_Toc8653377";
        set => base.HelpKey = value;
    }

    #region Конструктор

    public ExportToExcelControlViewModel(MainViewModel mainViewModel)
    {
        _mainViewModel = mainViewModel;

        // The limit leaves room for the longest role name plus the fixed part of an export file
        // name. For example, with a directory limit of 200, a longest role name of 50 and a fixed
        // part of 10, folders of up to 140 characters pass CheckPath.
        int maxPathLength = DirectoryOperations.MAX_LENGTH_PATH_STRING_TO_DIRECTORY - (ExportToExcelController.GetExportRoleNameMaxLength() + ExportToExcelController.FIXED_LENGTH_OF_PART_EXPORTED_FILE_NAME);
        ExportFolderPathMaxLength = maxPathLength;

        // Fills all three lists once. Later calls from the *IsActive setters find every populated
        // flag already set.
        PopulateTables();
    }

    public override void OnLoaded()
    {
        // A missing entry point gives an empty path, which contains none of the markers and so
        // hides forms mode.
        string path = _data.Package.EntryPoint?.PathToXsd ?? "";

        FormsIsVisible = path.Contains("_uk_") ||
            path.Contains("_aif_uk_") ||
            path.Contains("_aif_");

        // Raised after loading so that anything bound to the three paths reads them again,
        // including any validation through the indexer.
        OnPropertyChanged(nameof(ExportFolderPathTable));
        OnPropertyChanged(nameof(ExportFolderPathTree));
        OnPropertyChanged(nameof(ExportFolderPathForms));
    }

    #endregion


    #region Свойства
    public bool MultipleFiles
    {
        get => _multipleFiles;
        set
        {
            _multipleFiles = value;
            OnPropertyChanged(nameof(MultipleFiles));
        }
    }

    public bool FormsMultipleFiles
    {
        get => _formsMultipleFiles;

        set
        {
            _formsMultipleFiles = value;
            // Per-form mode. Clearing SelectedFormItems runs its handler, which recomputes each
            // form's enabled state and sets OpenAxis to null. The label is assigned after that, so
            // this text is the one that remains.
            if (_formsMultipleFiles)
            {
                SelectedFormTableRoleItems.Clear();
                SelectedFormItems.Clear();
                OpenAxisLabel = "Ось не выбрана.";
                FormValues = new ObservableCollection<object>(FormRoles);
                IsAllFormSelectCheckBoxVisible = false;
            }
            else
            {
                // Single-file mode lists FormTableRoles instead and shows the select-all box,
                // which acts only on SelectedFormTableRoleItems.
                SelectedFormItems.Clear();
                SelectedFormTableRoleItems.Clear();
                OpenAxisLabel = "Ось не предусмотрена. Выгрузка в единственный файл.";
                FormValues = new ObservableCollection<object>(FormTableRoles);
                IsAllFormSelectCheckBoxVisible = true;
            }
            OnPropertyChanged(nameof(FormsMultipleFiles));
        }
    }

    public bool ExportWithDataOnly
    {
        get => _exportWithDataOnly;
        set
        {
            _exportWithDataOnly = value;
            OnPropertyChanged(nameof(ExportWithDataOnly));
        }
    }

    public bool TableIsActive
    {
        get => _tableIsActive;

        set
        {
            // Acting only on a real change prevents repeated bindings from re-raising the path
            // notifications and re-running PopulateTables.
            if (_tableIsActive != value)
            {
                _tableIsActive = value;
                OnPropertyChanged(nameof(TableIsActive));
                OnPropertyChanged(nameof(ExportFolderPathTable));
                PopulateTables();
            }
        }
    }

    public bool TreeIsActive
    {
        get => _treeIsActive;

        set
        {
            if (_treeIsActive != value)
            {
                _treeIsActive = value;
                OnPropertyChanged(nameof(TreeIsActive));
                OnPropertyChanged(nameof(ExportFolderPathTree));
                PopulateTables();
            }
        }
    }

    public bool FormsIsActive
    {
        get => _formsIsActive;

        set
        {
            if (_formsIsActive != value)
            {
                _formsIsActive = value;
                OnPropertyChanged(nameof(FormsIsActive));
                OnPropertyChanged(nameof(ExportFolderPathForms));
                PopulateTables();
            }
        }
    }
    /// <summary>
    /// Set in OnLoaded from the entry point's schema path.
    /// </summary>
    public bool FormsIsVisible
    {
        get => _formsIsVisible;
        set
        {
            _formsIsVisible = value;
            OnPropertyChanged(nameof(FormsIsVisible));
        }
    }

    /// <summary>
    /// Set through the dispatcher by each export branch and cleared in ExportToExcel's finally
    /// block.
    /// </summary>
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

    // Выбранные пункты дерева
    public ObservableCollection<ExcelPrDefRole> SelectedTreeItems
    {
        get
        {
            // Created on first access, with its handler attached exactly once.
            if (_selectedTreeItems == null)
            {
                _selectedTreeItems = new ObservableCollection<ExcelPrDefRole>();
                _selectedTreeItems.CollectionChanged += SelectedTreeItems_CollectionChanged;
            }
            return _selectedTreeItems;
        }
    }

    /// <summary>
    /// Raised by the IsAllTreeSelected setter around its loop, so wrapper changes made there do not
    /// recompute the tri-state from a half-updated collection.
    /// </summary>
    bool pauseSelectedTreeItemsCollectionChanged = false;
    void SelectedTreeItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (!pauseSelectedTreeItemsCollectionChanged)
        {
            SetAllTreeSelected();
        }
    }

    // Выбранные пункты таблиц
    public ObservableCollection<XbrlReportRole> SelectedTableItems
    {
        get
        {
            if (_selectedTableItems == null)
            {
                _selectedTableItems = new ObservableCollection<XbrlReportRole>();
                _selectedTableItems.CollectionChanged += SelectedTableItems_CollectionChanged;
            }
            return _selectedTableItems;
        }
    }

    // Выбранные пункты форм
    public ObservableCollection<DisclosureForm> SelectedFormItems
    {
        get
        {
            if (_selectedFormItems == null)
            {
                _selectedFormItems = new ObservableCollection<DisclosureForm>();
                _selectedFormItems.CollectionChanged += SelectedFormItems_CollectionChanged;
            }
            return _selectedFormItems;
        }
    }

    void SelectedFormItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Every form is re-tested against the whole current selection. A form that has become
        // incompatible is also unchecked, so it cannot stay selected while disabled.
        foreach (var form in FormRoles)
        {
            form.IsEnabled = form.Value.IsCompatible(SelectedFormItems);
            if (!form.IsEnabled && form.IsSelected)
            {
                form.IsSelected = false;
            }
        }
        // OpenAxis follows the first selected form that is a DisclosureFormOpenAxis, or becomes
        // null when there is none. Its setter clears the chosen axis members whenever the axis
        // changes.
        this.OpenAxis = this.SelectedFormItems?
            .Where(p => p is DisclosureFormOpenAxis)?
            .Select(p => (DisclosureFormOpenAxis)p).FirstOrDefault();
        
        // Both commands depend on the form selection and the open axis, so their CanExecute is
        // queried again here.
        SelectOpenAxisMembersCommand.NotifyCanExecuteChanged();
        OKCommand.NotifyCanExecuteChanged();
    }

    // Выбранные элемент Таблиц форм
    ObservableCollection<XbrlReportRole> _selectedFormTableRoleItems;
    public ObservableCollection<XbrlReportRole> SelectedFormTableRoleItems
    {
        get
        {
            if (_selectedFormTableRoleItems == null)
            {
                _selectedFormTableRoleItems = new ObservableCollection<XbrlReportRole>();
                _selectedFormTableRoleItems.CollectionChanged += SelectedFormTableRoleItems_CollectionChanged;
            }
            return _selectedFormTableRoleItems;
        }
    }
    /// <summary>
    /// Raised by the IsAllFormSelected setter while it updates every form table role wrapper.
    /// </summary>
    bool pauseSelectedFormTableRoleItemsCollectionChanged = false;
    void SelectedFormTableRoleItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (!pauseSelectedFormTableRoleItemsCollectionChanged)
        {
            SetAllFormSelected();
        }
    }
    // Коллеуия выбора таблиц
    public ObservableCollection<SelectableWrapper<XbrlReportRole>> TableRoles
    {
        get { return _tableRoles; }
        set
        {
            _tableRoles = value; OnPropertyChanged(nameof(TableRoles));
        }
    }

    // Коллеуия выбора ролей дерева
    public ObservableCollection<SelectableWrapper<ExcelPrDefRole>> TreeRoles
    {
        get { return _treeRoles; }
        set { _treeRoles = value; OnPropertyChanged(nameof(TreeRoles)); }
    }

    /// <summary>
    /// The forms list shows FormRoles in per-form mode and FormTableRoles in single-file mode;
    /// FormsMultipleFiles swaps between them.
    /// </summary>
    ObservableCollection<object> _formValues;
    public ObservableCollection<object> FormValues
    {
        get { return _formValues; }
        set { _formValues = value; OnPropertyChanged(nameof(FormValues)); }
    }

    ObservableCollection<SelectableWrapper<XbrlReportRole>> _formTableRoles;
    public ObservableCollection<SelectableWrapper<XbrlReportRole>> FormTableRoles
    {
        get { return _formTableRoles; }
        set { _formTableRoles = value; OnPropertyChanged(nameof(FormTableRoles)); }
    }
    // Коллеуия выбора форм
    public ObservableCollection<SelectableWrapper<DisclosureForm>> FormRoles
    {
        get { return _formRoles; }
        set { _formRoles = value; OnPropertyChanged(nameof(FormRoles)); }
    }

    /// <summary>
    /// Необходимо ли при выполнении выгрузки использовать формат вместо кодов при выгрузке значения измерений элементов, заданных кодами.
    /// </summary>
    public bool UseFormat
    {
        // Only the tree export reads this, copying it to a local; the table and forms writers do
        // not receive it.
        get { return _useFormat; }
        set
        {
            if (_useFormat != value)
            {
                _useFormat = value;
                OnPropertyChanged(nameof(UseFormat));
            }
        }
    }

    public string ExportFolderPathTree
    {
        get => _exportFolderPathTree;
        set
        {
            // Each path setter also raises ErrorDirectory.
            _exportFolderPathTree = value;
            OnPropertyChanged(nameof(ExportFolderPathTree));
            OnPropertyChanged(nameof(ErrorDirectory));
        }
    }
    private string? _exportFolderPathTable;
    public string? ExportFolderPathTable
    {
        get
        {
            return _exportFolderPathTable;
        }

        set
        {
            _exportFolderPathTable = value;
            OnPropertyChanged(nameof(ExportFolderPathTable));
            OnPropertyChanged(nameof(ErrorDirectory));
        }
    }

    private string? _exportFolderPathForms;
    public string? ExportFolderPathForms
    {
        get
        {
            return _exportFolderPathForms;
        }

        set
        {
            _exportFolderPathForms = value;
            OnPropertyChanged(nameof(ExportFolderPathForms));
            OnPropertyChanged(nameof(ErrorDirectory));            
        }
    }

    /// <summary>
    /// Set once in the constructor; CheckPath rejects any path longer than this.
    /// </summary>
    public int ExportFolderPathMaxLength { get; private set; }

    bool _isFullExport = true;
    /// <summary>
    /// Read only by the tree export, which passes it to ProcessExportToExcel.
    /// </summary>
    public bool IsFullExport
    {
        get { return _isFullExport; }
        set
        {
            if (_isFullExport != value)
            {
                _isFullExport = value;
                OnPropertyChanged(nameof(IsFullExport));
                OnPropertyChanged("Reports");
            }
        }
    }

    #endregion

    #region Команды

    private AsyncRelayCommand _selectTreeExportPathFolderCommand;
    /// <summary>
    /// Each command is created lazily on first access, and its work is wrapped in _uex.Invoke.
    /// </summary>
    public AsyncRelayCommand SelectTreeExportPathFolderCommand => _selectTreeExportPathFolderCommand ?? (_selectTreeExportPathFolderCommand = new AsyncRelayCommand(() => _uex.Invoke(SelectTreeExportePathFolderCommandExecute)));

    private AsyncRelayCommand _selectTableExportPathFolderCommand;
    public AsyncRelayCommand SelectTableExportPathFolderCommand => _selectTableExportPathFolderCommand ?? (_selectTableExportPathFolderCommand = new AsyncRelayCommand(() => _uex.Invoke(SelectTableExportePathFolderCommandExecute)));

    private AsyncRelayCommand _selectFormsExportPathFolderCommand;
    public AsyncRelayCommand SelectFormsExportPathFolderCommand => _selectFormsExportPathFolderCommand ?? (_selectFormsExportPathFolderCommand = new AsyncRelayCommand(() => _uex.Invoke(SelectFormsExportePathFolderCommandExecute)));

    private AsyncRelayCommand? _okCommand;
    /// <summary>
    /// OK is gated by CanExportCommandExecute, which is queried again only where
    /// NotifyCanExecuteChanged is called: after picking a table or forms folder, changing the forms
    /// selection, or choosing axis members.
    /// </summary>
    public AsyncRelayCommand OKCommand => _okCommand ?? (_okCommand = new AsyncRelayCommand(() => _uex.Invoke(OKPressed), CanExportCommandExecute));

    private AsyncRelayCommand? _cancelCommand;
    public AsyncRelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelCommandExecute));


    /// <summary>
    /// Closes the dialog with a null result. Any failure is logged and rethrown to the caller.
    /// </summary>
    private async Task CancelCommandExecute()
    {
        try
        {
            CloseDialog(null);
        }
        catch (Exception ex)
        {
            _logger.Error($"Ошибка при отмене экспорта: {ex.Message}");
            throw;
        }
    }

    bool changesApplied = false;

    /// <summary>
    /// The dialog closes with true only when the export set changesApplied. After a path error, a
    /// directory error or an unsuccessful tree export, it stays open.
    /// </summary>
    private async Task OKPressed()
    {
        await ApplyChanges();
        if (changesApplied)
        {
            CloseDialog(true);
        }
    }

    private async Task ApplyChanges()
    {
        // Reset before each attempt so a previous run's success cannot close the dialog.
        changesApplied = false;
        await ExportToExcel();
    }
    private async Task SelectTreeExportePathFolderCommandExecute()
    {
        ExportFolderPathTree = await SingletonDialogService.FolderOpen("");
    }

    private async Task SelectTableExportePathFolderCommandExecute()
    {
        ExportFolderPathTable = await SingletonDialogService.FolderOpen("");
        OKCommand.NotifyCanExecuteChanged();
    }

    private async Task SelectFormsExportePathFolderCommandExecute()
    {
        ExportFolderPathForms = await SingletonDialogService.FolderOpen("");
        OKCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Mode priority here is table, then forms, then tree. Example: in per-form mode with a form
    /// whose open axis is real, OK stays disabled until at least one axis member is chosen; a form
    /// with the empty axis needs none.
    /// </summary>
    private bool CanExportCommandExecute()
    {        
        if (TableIsActive)
        {
            return SelectedTableItems.Count > 0 && !HasErrors;
        }
        else if (FormsIsActive)
        {
            if (FormsMultipleFiles)
            {
                return SelectedFormItems.Count > 0 && !HasErrors &&
                    (OpenAxis == null || 
                    OpenAxis.AxisQname == DisclosureFormOpenAxis.EmptyAxisQname ||
                    SelectedOpenAxisMembers.Count > 0);
            } 
            else
            {
                return SelectedFormTableRoleItems.Count > 0 && !HasErrors;
            }
        }
        else
        {
            return SelectedTreeItems.Count > 0 && !HasErrors;
        }
    }

    public void SelectCurrentTable()
    {
        // Clearing first leaves only the main window's current table selected. Wrappers are
        // matched by role.
        SelectedTableItems.Clear();

        // Текущий элемент TreeView
        if (_mainViewModel.SelectedTable != null && TableRoles != null && TableRoles.Any())
        {
            var wrappedTable = TableRoles.FirstOrDefault(p => p.Value.Role == _mainViewModel.SelectedTable.Role);
            if (wrappedTable != null)
            {
                wrappedTable.IsSelected = true;
            }
        }
    }

    public void SelectCurrentRole()
    {
        SelectedTreeItems.Clear();

        // Текущий элемент TreeView
        if ((_mainViewModel.SelectedTreeRole != null) && (TreeRoles != null) && TreeRoles.Any())
        {

            // The main window's tree role is cast to TreeItemRole, and wrappers are compared by
            // its Role.
            var wrappedRole = TreeRoles.FirstOrDefault(p => p.Value.Role == (_mainViewModel.SelectedTreeRole as TreeItemRole)?.Role);
            if (wrappedRole != null)
            {
                wrappedRole.IsSelected = true;
            }
        }
    }

    private bool _tablesIsPopulated = false;
    private bool _rolesIsPopulated = false;
    private bool _formsIsPopulated = false;
    private DisclosureForms? forms;
    /// <summary>
    /// Builds each list at most once, guarded by its flag. Each wrapper receives its own list's
    /// selection collection, so tables, tree roles, forms and form table roles keep separate
    /// selections.
    /// </summary>
    private void PopulateTables()
    {
        if (!_tablesIsPopulated)
        {
            // ListTables pairs are passed with the second element in the label position and the
            // first in the role position, matching the Label and Role order used for forms below.
            TableRoles = new ObservableCollection<SelectableWrapper<XbrlReportRole>>(_data.TaxonomyInfo.ListTables
                .Select(t => new SelectableWrapper<XbrlReportRole>(new XbrlReportRole(t.Item2, t.Item1), SelectedTableItems)));

            SelectCurrentTable();

            _tablesIsPopulated = true;
        }

        if (!_rolesIsPopulated)
        {
            TreeRoles = new ObservableCollection<SelectableWrapper<ExcelPrDefRole>>(_data.DefinitionTree.Roles
                .Select(p => new SelectableWrapper<ExcelPrDefRole>(
                    new ExcelPrDefRole(new TreeItemRole(_data.DefinitionTree.InformationProvider, p)), SelectedTreeItems)));

            SelectCurrentRole();

            _rolesIsPopulated = true;
        }

        if (!_formsIsPopulated)
        {
            // Disclosure forms are built from the main window's table list.
            forms = new DisclosureForms(_mainViewModel.Tables.Select(p => new XbrlReportRole(p.Label, p.Role)).ToList());
            FormRoles = new ObservableCollection<SelectableWrapper<DisclosureForm>>(forms.Forms
                .Select(t => new SelectableWrapper<DisclosureForm>(t, SelectedFormItems)));
            FormTableRoles = new ObservableCollection<SelectableWrapper<XbrlReportRole>>(_data.TaxonomyInfo.ListTables
                .Select(t => new SelectableWrapper<XbrlReportRole>(new XbrlReportRole(t.Item2, t.Item1), SelectedFormTableRoleItems)));

            _formsIsPopulated = true;
            FormValues = new ObservableCollection<object>(FormRoles);

            // The initial enablement is tested against the still-empty form selection, as the
            // SelectedFormItems handler does later.
            foreach (var form in FormRoles)
            {
                form.IsEnabled = form.Value.IsCompatible(SelectedFormItems);
                if (!form.IsEnabled && form.IsSelected)
                {
                    form.IsSelected = false;
                }
            }
        }
    }

    // использую чтобы возвращать размер, выбранной папки, чтобы проверить, возможно ли подставить наименование файла выгрузки
    public int SelectedPathFromAboveMaxLength { get; set; }
    bool pauseSelectedTableItemsCollectionChanged = false;
    void SelectedTableItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (!pauseSelectedTableItemsCollectionChanged)
        {
            SetAllTableSelected();
        }
    }
    /// <summary>
    /// Derives the tri-state from counts: none selected gives false, as many as TableRoles gives
    /// true, and anything else gives null. With 3 of 5 tables checked, the box shows null. A true
    /// or false result is also re-applied to every wrapper by the setter.
    /// </summary>
    void SetAllTableSelected()
    {
        if (_selectedTableItems?.Count == 0)
        {
            this.IsAllTableSelected = false;
        }
        else if (_selectedTableItems?.Count == TableRoles?.Count)
        {
            this.IsAllTableSelected = true;
        }
        else
        {
            this.IsAllTableSelected = null;
        }
    }
    public Nullable<bool> IsAllTableSelected
    {
        get { return isAllTableSelected; }
        set
        {
            isAllTableSelected = value;
            // Only a definite value is pushed onto the wrappers; null just records the mixed
            // state. The pause flag is cleared in finally, so a failure inside the loop cannot
            // leave the handler switched off.
            if (isAllTableSelected != null)
            {
                try
                {
                    pauseSelectedTableItemsCollectionChanged = true;
                    foreach (var t in TableRoles)
                    {
                        t.IsSelected = isAllTableSelected.Value;
                    }
                }
                finally
                {
                    pauseSelectedTableItemsCollectionChanged = false;
                }
            }
            OnPropertyChanged(nameof(IsAllTableSelected));
        }
    }
    void SetAllTreeSelected()
    {
        if (_selectedTreeItems?.Count == 0)
        {
            this.IsAllTreeSelected = false;
        }
        else if (_selectedTreeItems?.Count == TreeRoles?.Count)
        {
            this.IsAllTreeSelected = true;
        }
        else
        {
            this.IsAllTreeSelected = null;
        }
    }
    public Nullable<bool> IsAllTreeSelected
    {
        get { return isAllTreeSelected; }
        set
        {
            isAllTreeSelected = value;
            if (isAllTreeSelected != null)
            {
                try
                {
                    pauseSelectedTreeItemsCollectionChanged = true;
                    foreach (var t in TreeRoles)
                    {
                        t.IsSelected = isAllTreeSelected.Value;
                    }
                }
                finally
                {
                    pauseSelectedTreeItemsCollectionChanged = false;
                }
            }
            OnPropertyChanged(nameof(IsAllTreeSelected));
        }
    }
    void SetAllFormSelected()
    {
        // Counts the form table roles used in single-file mode, not SelectedFormItems.
        if (_selectedFormTableRoleItems?.Count == 0)
        {
            this.IsAllFormSelected = false;
        }
        else if (_selectedFormTableRoleItems?.Count == FormTableRoles?.Count)
        {
            this.IsAllFormSelected = true;
        }
        else
        {
            this.IsAllFormSelected = null;
        }
    }
    /// <summary>
    /// Switched by FormsMultipleFiles: shown only in single-file mode.
    /// </summary>
    public bool isAllFormSelectCheckBoxVisible = false;
    public bool IsAllFormSelectCheckBoxVisible
    {
        get { return isAllFormSelectCheckBoxVisible; }
        set
        {
            isAllFormSelectCheckBoxVisible = value;
            OnPropertyChanged(nameof(IsAllFormSelectCheckBoxVisible));
        }
    }
    public Nullable<bool> IsAllFormSelected
    {
        get { return isAllFormSelected; }
        set
        {
            isAllFormSelected = value;
            if (isAllFormSelected != null)
            {
                try
                {
                    pauseSelectedFormTableRoleItemsCollectionChanged = true;
                    foreach (var t in FormTableRoles)
                    {
                        t.IsSelected = isAllFormSelected.Value;
                    }
                }
                finally
                {
                    pauseSelectedFormTableRoleItemsCollectionChanged = false;
                }
            }
            OnPropertyChanged(nameof(IsAllFormSelected));
        }
    }
    #endregion

    #region INotifyDataErrorInfo

    /// <summary>
    /// Checks run in order: empty path, then length, then forbidden characters; only the first
    /// failure is reported. The caller sets the error flag of the tab being checked.
    /// </summary>
    private string CheckPath(string? path)
    {
        string result = "";
        if (string.IsNullOrWhiteSpace(path))
        {
            result = "Должен быть указан путь к директории выгрузки.";
        }
        else if (path.Length > ExportFolderPathMaxLength)
        {
            result = $"Превышена допустимая длина пути к директории выгрузки. Допустимая длина {ExportFolderPathMaxLength}. Текущая длина {path.Length}.";
        }
        else
        {
            if (!DirectoryOperations.CheckingDirectoryPathForForbiddenCharacters(path, out char foundSymbol))
            {
                result = $"Путь к директории выгрузки содержит {foundSymbol}.";
            }
        }

        return result;
    }

    public override string this[string columnName]
    {
        get
        {
            // Only the three path property names are checked; any other name returns an empty
            // string. Each check also refreshes that mode's HasErrorDirectory flag, which keeps
            // its last value until the indexer runs again for that name.
            string result = string.Empty;

            switch (columnName)
            {
                case nameof(ExportFolderPathTree):
                    result = CheckPath(ExportFolderPathTree);
                    HasErrorDirectoryTree = !string.IsNullOrEmpty(result);
                    break;
                case nameof(ExportFolderPathTable):
                    result = CheckPath(ExportFolderPathTable);
                    HasErrorDirectoryTable = !string.IsNullOrEmpty(result);
                    break;
                case nameof(ExportFolderPathForms):
                    result = CheckPath(ExportFolderPathForms);
                    HasErrorDirectoryForms = !string.IsNullOrEmpty(result);
                    break;
            }

            return result;
        }
    }

    /// <summary>
    /// Both keys match no case in the indexer, so these evaluate to an empty string.
    /// </summary>
    public string Error => this[string.Empty];
    public string ErrorDirectory => this["ExportFolderPath"];
    public bool HasErrorDirectoryTree { get; set; }
    public bool HasErrorDirectoryTable { get; set; }
    public bool HasErrorDirectoryForms { get; set; }
    public override bool HasErrors
    {
        get
        {
            // Reports only the active mode's flag, checking table, then forms, then tree, the same
            // order as CanExportCommandExecute.
            if (TableIsActive)
            {
                return HasErrorDirectoryTable;
            }
            else if (FormsIsActive)
            {
                return HasErrorDirectoryForms;
            }
            else
            {
                return HasErrorDirectoryTree; 
            }
        }
    }


    #endregion

    #region Методы


    private List<ExcelPrDefRole> GetRolesForExport()
    {
        // Builds new wrappers for every definition-tree role, regardless of the current selection.
        return _data.DefinitionTree.Roles.Select(p => new ExcelPrDefRole(new TreeItemRole(_data.DefinitionTree.InformationProvider, p))).ToList();
    }

    private async Task ExportToExcel()
    {
        // Checks the active mode's path, then its folder, then writes, retrying on file conflicts
        // as the user decides. Mode priority here is tree, then table, then forms. The early
        // returns come before the try block, so they leave IsBusy unchanged.
        changesApplied = false;
        if (TreeIsActive)
        {
            OnPropertyChanged(nameof(ExportFolderPathTree));
            var errors = GetErrors(nameof(ExportFolderPathTree));
            // The loop returns on the first entry whether or not it is null. Any entry therefore
            // stops the export, but only non-null ones are shown.
            foreach (object? error in errors)
            {
                if (error != null)
                {
                    await SingletonDialogService.ShowError(error.ToString());
                }
                return;
            }
        }
        else if (TableIsActive)
        {
            OnPropertyChanged(nameof(ExportFolderPathTable));
            var errors = GetErrors(nameof(ExportFolderPathTable));
            foreach (object? error in errors)
            {
                if (error != null)
                {
                    await SingletonDialogService.ShowError(error.ToString());
                }
                return;
            }
        }
        else if (FormsIsActive)
        {
            OnPropertyChanged(nameof(ExportFolderPathForms));
            var errors = GetErrors(nameof(ExportFolderPathForms));
            foreach (object? error in errors)
            {
                if (error != null)
                {
                    await SingletonDialogService.ShowError(error.ToString());
                }
                return; 
            }
        }

        // The folder itself is checked only after its path text passes. A false result stops the
        // export before anything is written.
        if(!await CheckDirectory())
        {
            return;
        }

        try
        {
            if (TreeIsActive)
            {
                IsBusy = true;

                CancellationTokenSource TokenSourceForExportToExcel = new CancellationTokenSource();
                BusyContent = "Выполнение выгрузки в Excel";

                // The selection and format flag are copied before the awaited export, so UI
                // changes made during the run cannot alter it.
                List<ExcelPrDefRole> selectedRoles = new List<ExcelPrDefRole>(SelectedTreeItems);
                bool useFormat = UseFormat;
                ExportToExcelMode exportMode = ExportToExcelMode.Default;

                _dispatcher.Invoke(() =>
                {
                    IsBusy = true;
                    BusyContent = "Выполнение выгрузки в Excel";
                });

                ExcelExporter exporter = new ExcelExporter();

                int maxLinesPerFile = 1000000;

                bool exportFinished = true;
                bool overwrite = false;
                // The loop repeats only when the user asks to retry a failed delete or agrees to
                // overwrite. Once set, overwrite stays true for later passes.
                do
                {
                    try
                    {
                        ExportProcessResult result = await exporter.ProcessExportToExcel(
                            _data, SingletonDialogService, _dispatcher, ExportFolderPathTree,
                            selectedRoles, exportMode, useFormat, maxLinesPerFile, IsFullExport, overwrite, TokenSourceForExportToExcel.Token);

                        _logger.Info($"FINISHED await ProcessExportToExcel");
                        if (result != null)
                        {
                            _logger.Info($"RESULT MESSAGE: {result.Message}");

                            // Only an Ok result marks the export as applied. Cancel is shown as
                            // information and leaves the dialog open, and a null result shows
                            // nothing.
                            changesApplied = (result.Result == ExportProcessResultType.Ok);
                            if (result.Result == ExportProcessResultType.Ok ||
                                result.Result == ExportProcessResultType.Cancel)
                            {
                                await SingletonDialogService.ShowInformation(result.Message);
                            }
                            else if (result.Result == ExportProcessResultType.Error ||
                            result.Result == ExportProcessResultType.NotInProgress)
                            {
                                await SingletonDialogService.ShowError(result.Message);
                            }
                            _logger.Info($"END IF");
                        }

                        exportFinished = true;
                    }
                    catch (ExportToExcelErrorWhenDeletingFileException ex)
                    {
                        // Ошибка при удалении файла, попробовать ещё раз?
                        if (!await SingletonDialogService.AskUser("Ошибка при удалении файла " + ex.FileName + ". Возможно файл открыт в другой программе. Повторить попытку удаления?"))
                        {
                            exportFinished = true;
                        }
                        else
                        {
                            exportFinished = false;
                        }
                    }
                    catch (ExportToExcelFileExistsException ex)
                    {
                        // Файл уже существует, перезаписать?
                        if (!await SingletonDialogService.AskUser("Файл " + ex.FileName + " уже существует на диске. Перезаписать?"))
                        {
                            exportFinished = true;
                        }
                        else
                        {
                            overwrite = true;
                            exportFinished = false;
                        }
                    }
                } while (!exportFinished);
            }
            else if (TableIsActive)
            {
                // Here overwrite is the loop's exit flag: true ends the loop. allowOverWriteFiles
                // is the permission given to the next writer built.
                allowOverWriteFiles = false;
                bool overwrite = false;

                this.TokenSourceForExportToExcel = new CancellationTokenSource();
                _dispatcher.Invoke(() =>
                {
                    IsBusy = true;
                    BusyContent = "Выполнение выгрузки в Excel";
                });

                IList<XbrlReportRole> selectedRoles = null;
                XlsxInformationProvider informationProvider = null!;
                // The selection snapshot and the information provider are built on a worker task.
                // informationProvider is assigned there and used after the await.
                await Task.Factory.StartNew(() =>
                {
                    selectedRoles = SelectedTableItems.ToList();

                    informationProvider = new XlsxInformationProvider(_data.TaxonomyInfo.Taxonomy, new AspectTupleInstanceCreator(_data.TaxonomyInfo.Taxonomy, _data.Package.XBRLInstance), selectedRoles);
                });

                do
                {
                    try
                    {
                        // Выгрузить таблицы
                        XslxWriter writer = XslxWriter.XlsxWriterBuilder.Create(informationProvider)
                            .WithPath(ExportFolderPathTable)
                            .WithXslxFileName(Path.Combine(ExportFolderPathTable, _data.Package.Name + ".xlsx"))
                            .WithExportWithDataOnly(ExportWithDataOnly)
                            .WithMultipleFiles(MultipleFiles)
                            .WithCancellationToken(this.TokenSourceForExportToExcel)
                            .WithOverwriteFiles(allowOverWriteFiles)
                            .Build();

                        try
                        {
                            // Draw runs off the UI thread. Awaiting the task rethrows the original
                            // exception, so file-conflict exceptions from Draw reach the catches
                            // below.
                            await Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    writer.Draw();
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error($"Ошибка в процессе выполнения выгрузки в Excel: {ex.Message} {ex.Source}", ex);
                                    throw;
                                }
                            });
                            // The loaded value count is passed to GetNoun with three noun forms to
                            // choose from.
                            await SingletonDialogService.ShowInformation($"Выгрузка в Excel завершена. Выгружено {informationProvider.LoadedVals} {TextUtils.GetNoun(informationProvider.LoadedVals, "значение", "значения", "значений")}.");
                        }
                        catch (WriteOperationCancelledException)
                        {
                            await SingletonDialogService.ShowInformation("Операция прервана пользователем");
                        }
                        // Reached after the write completes or after user cancellation; setting
                        // the exit flag ends the loop.
                        changesApplied = true;

                        overwrite = true;
                    }
                    catch (RewritableFileOpenException ex)
                    {
                        // Файл уже существует, перезаписать?
                        if (await SingletonDialogService.AskUser("Файл " + ex.FileName + " уже существует на диске. Перезаписать файл?"))
                        {
                            allowOverWriteFiles = true;
                        }
                        else
                        {
                            overwrite = true;
                        }
                    }
                    catch (RewritableFileLockedException ex)
                    {
                        // Файл открыт в другой программе, повторить попытку?
                        if (await SingletonDialogService.AskUser("Файл " + ex.FileName + " открыт в другой программе. Повторить попытку перезаписи?"))
                        {
                            allowOverWriteFiles = true;
                        }
                        else
                        {
                            overwrite = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Ends the loop and passes the failure to the outer catch, which logs it
                        // and shows the message.
                        overwrite = true;
                        throw;
                    }
                } while (!overwrite);
            }
            else if (FormsIsActive)
            {
                // Same retry scheme as the table branch, but with the forms writer.
                allowOverWriteFiles = false;
                bool overwrite = false;

                this.TokenSourceForExportToExcel = new CancellationTokenSource();
                _dispatcher.Invoke(() =>
                {
                    IsBusy = true;
                    BusyContent = "Выполнение выгрузки форм раскрытия в Excel";
                });

                FormXlsxInformationProvider informationProvider = null!;
                await Task.Factory.StartNew(() =>
                {
                    informationProvider = new FormXlsxInformationProvider(_data.TaxonomyInfo.Taxonomy,
                        new AspectTupleInstanceCreator(_data.TaxonomyInfo.Taxonomy, _data.Package.XBRLInstance));
                });
                // Holds at most one entry: the current open axis mapped to the chosen members list
                // itself. It is added only when the axis is not the empty one.
                var selectedOpenAxisMembers = new Dictionary<System.Xml.XmlQualifiedName, IList<string>>();
                if (OpenAxis != null && OpenAxis.AxisQname != DisclosureFormOpenAxis.EmptyAxisQname)
                {
                    selectedOpenAxisMembers.Add(OpenAxis.AxisQname, this.SelectedOpenAxisMembers);
                }


                do
                {
                    try
                    {
                        // Экспорт форм раскрытия
                        FormXslxWriter.FormXlsxWriterBuilder formXslxWriterBuilder = FormXslxWriter.FormXlsxWriterBuilder.Create(informationProvider)
                            .WithPath(ExportFolderPathForms)
                            .WithMultipleFiles(FormsMultipleFiles)
                            .WithSelectedForms(SelectedFormItems.ToList())
                            .WithSelectedTableRoles(SelectedFormTableRoleItems.ToList())
                            .WithSelectedOpenAxisMembers(selectedOpenAxisMembers)
                            .WithCancellationToken(this.TokenSourceForExportToExcel)
                            .WithOverwriteFiles(allowOverWriteFiles);

                        FormXslxWriter writer = formXslxWriterBuilder.Build();

                        try
                        {
                            await Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    writer.Draw();
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error($"Ошибка в процессе выполнения выгрузки в Excel: {ex.Message} {ex.Source}", ex);
                                    throw;
                                }
                            });
                            await SingletonDialogService.ShowInformation($"Выгрузка в Excel завершена. Выгружено {informationProvider.LoadedVals} {TextUtils.GetNoun(informationProvider.LoadedVals, "значение", "значения", "значений")}.");
                        }
                        catch (WriteOperationCancelledException)
                        {
                            await SingletonDialogService.ShowInformation("Операция прервана пользователем");
                        }
                        changesApplied = true;

                        overwrite = true;
                    }
                    catch (RewritableFileOpenException ex)
                    {
                        // Файл уже существует, перезаписать?
                        if (await SingletonDialogService.AskUser("Файл " + ex.FileName + " уже существует на диске. Перезаписать файл?"))
                        {
                            allowOverWriteFiles = true;
                        }
                        else
                        {
                            overwrite = true;
                        }
                    }
                    catch (RewritableFileLockedException ex)
                    {
                        // Файл открыт в другой программе, повторить попытку?
                        if (await SingletonDialogService.AskUser("Файл " + ex.FileName + " открыт в другой программе. Повторить попытку перезаписи?"))
                        {
                            allowOverWriteFiles = true;
                        }
                        else
                        {
                            overwrite = true;
                        }
                    }
                    catch (Exception)
                    {
                        overwrite = true;
                        throw;
                    }
                } while (!overwrite);
            }
        }
        catch (Exception ex)
        {
            // Receives failures from anywhere in the try block, including exceptions rethrown from
            // the retry loops.
            _logger.Error($"Ошибка в процессе выполнения выгрузки в Excel: {ex.Message} {ex.Source}");
            await SingletonDialogService.ShowError($"Ошибка в процессе выполнения выгрузки в Excel: {ex.Message}");
        }
        finally
        {
            // Busy state is cleared through the dispatcher whatever the outcome of the try block.
            _dispatcher.Invoke(() =>
            {
                IsBusy = false;
                BusyContent = "";
            });
        }
    }

    private async Task<bool> CheckDirectory()
    {
        // Takes the active mode's path in tree, table, forms order; if no mode is active, the path
        // stays empty. Every failure shows a message and returns false, which makes ExportToExcel
        // stop.
        string path = "";
        if (TreeIsActive)
        {
            path = ExportFolderPathTree;
        }
        else if (TableIsActive)
        {
            path = ExportFolderPathTable;
        }
        else if (FormsIsActive)
        {
            path = ExportFolderPathForms;
        }
        
        try
        {
            if (!DirectoryOperations.CheckExistsDirectory(path, false))
            {
                await SingletonDialogService.ShowError("Некорректный путь к каталогу выгрузки: " + path);
                return false;
            }
        }
        catch (ArgumentException ex)
        {
            _logger.Error($"Некорректный формат пути к каталогу выгрузки: {ex.Message}");
            await SingletonDialogService.ShowError("Некорректный формат пути к каталогу выгрузки.");
            return false;
        }
        catch (UnauthorizedAccessException ulex)
        {
            _logger.Error($"Попытка выполнить несакционированную операцию. {ulex.Message}");
            await SingletonDialogService.ShowError($"Доступ к {path} запрещен.");
            return false;
        }
        catch (DirectoryNotFoundException dnex)
        {
            // Такой вариант не должен сработат, т.к. до выгрузки директория проверяется на существование
            // в методе выше DirectoryOperations.CheckExistsDirectory(path)
            _logger.Error($"Ошибка при попытке найти/создать директорию. {path} {dnex.Message}");
            await SingletonDialogService.ShowError($"Не удалось создать директорию {path}. Нет доступа.");
            return false;
        }
        catch (Exception ex)
        {
            _logger.Error($"Ошибка при выполнении выгрузки: {ex.Message}");
            await SingletonDialogService.ShowError($"Ошибка при выполнении выгрузки. Подробности в файле лога.");
            return false;
        }

        return true;
    }


    private AsyncRelayCommand? _selectOpenAxisMembersCommand;
    public AsyncRelayCommand SelectOpenAxisMembersCommand => _selectOpenAxisMembersCommand ?? (_selectOpenAxisMembersCommand = new AsyncRelayCommand(() => _uex.Invoke(SelectOpenAxisMembers),CanSelectOpenAxisMembers));

    public bool CanSelectOpenAxisMembers() 
    {
        // Choosing members applies only in per-form mode, with a selected form whose open axis is
        // real.
        return FormsMultipleFiles &&
            SelectedFormItems.Count > 0 && OpenAxis != null && OpenAxis.AxisQname != DisclosureFormOpenAxis.EmptyAxisQname;
    }

    public List<string> GetOpenAxisMembers(System.Xml.XmlQualifiedName openAxisQname)
    {
        // Uses the first opened dimension with a matching qualified name. If there is none, an
        // empty list is returned and the dialog shows no choices.
        HycDimensionExt? member = _data.Package.OpenedDimensions
            .Where(p => p.Qname.Equals(openAxisQname))
            .FirstOrDefault();

        if (member != null)
        {
            return member.Domains.Select(p => p.DisplayName).ToList();
        }
        return new List<string>();
    }
    /// <summary>
    /// Read by CanExportCommandExecute and by the forms export. The OpenAxis setter clears it in
    /// place, while SelectOpenAxisMembers replaces it with a new list.
    /// </summary>
    public List<string> SelectedOpenAxisMembers { get; set; } = new List<string>();
    private string openAxisLabel = "Ось не выбрана.";
    public string OpenAxisLabel
    {
        get => openAxisLabel;
        set
        {
            openAxisLabel = value;
            OnPropertyChanged(nameof(OpenAxisLabel));
        }
    }

    private string openAxisMembers = "";
    public string OpenAxisMembers
    {
        get => openAxisMembers;
        set
        {
            openAxisMembers = value;
            OnPropertyChanged(nameof(OpenAxisMembers));
        }
    }

    private async Task SelectOpenAxisMembers()
    {
        if (OpenAxis != null && OpenAxis.AxisQname != DisclosureFormOpenAxis.EmptyAxisQname)
        {
            System.Xml.XmlQualifiedName openAxisQname = openAxis.AxisQname;
            List<string> openAxisMembers = GetOpenAxisMembers(openAxisQname);

            var vm = SingletonDialogService.CreateDialogWindow<SelectItemsControlViewModel>();
            vm.Init(openAxisMembers, SelectedOpenAxisMembers);
            // Only an explicit true result applies the choice; false or null keeps the previous
            // members.
            if (await SingletonDialogService.ShowDialogWindow(this, vm)==true)
            {
                SelectedOpenAxisMembers = new List<string>(vm.SelectedItems);

                // Aggregate throws on an empty sequence, hence the count check. Members A, B and C
                // become "A,B,C".
                if (SelectedOpenAxisMembers.Count > 0)
                {
                    OpenAxisMembers = SelectedOpenAxisMembers
                        .Aggregate((p1, p2) => p1 + "," + p2);
                }
                else
                {
                    OpenAxisMembers = "";
                }
                OKCommand.NotifyCanExecuteChanged();
            }
        }
    }

    private DisclosureFormOpenAxis? openAxis;
    public DisclosureFormOpenAxis? OpenAxis 
    {
        get => openAxis;
        set
        {
            // A change of axis drops the chosen members and their joined text, since they belong
            // to the old axis. An empty AxisLabel shows the no-axis, single-file text.
            var oldOpenAxis = openAxis;
            openAxis = value;
            if(openAxis != oldOpenAxis )
            {
                SelectedOpenAxisMembers.Clear();
                OpenAxisMembers = "";
                if (openAxis != null)
                {
                    OpenAxisLabel = openAxis.AxisLabel == "" ?
                        "Ось не предусмотрена. Выгрузка в единственный файл." :
                        "Ось: " + openAxis.AxisLabel;
                }
                else
                {
                    OpenAxisLabel = "Ось не выбрана.";

                }
            }
        }
    
    }

    #endregion    
}
