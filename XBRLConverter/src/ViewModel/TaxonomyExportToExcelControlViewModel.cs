/*
 * Backs a dialog that exports taxonomy reports to Excel in one of two modes: a table list built
 * from the loaded taxonomy's tables, or a report tree built by a TreeViewTaxonomyBuilder.
 * Switching to the tree mode or changing the full/fact choice triggers SetTreeReports, which
 * builds the builder and fact reports on a background task the first time. It then hands them back
 * to MainViewModel so a later dialog reuses them through the constructor. Each mode has its own
 * folder path, which is validated through IDataErrorInfo. The export command checks the folder and
 * then calls SuccessAction, leaving the export itself to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Command;
using TaxonomyReaderApp;
using System.Threading.Tasks;
using XBRLConverter.Helpers;
using XBRLConverter.Log;
using XBRLConverter.Model.Xlsx;
using XBRLConverter.Services;
using XBRLConverter.Xbrl_Handle;
using MessageBox = System.Windows.Forms.MessageBox;

namespace XBRLConverter.ViewModel
{
    public class TaxonomyExportToExcelControlViewModel : XBRLConverterBaseViewModel, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Created lazily by SelectedTreeItems, so callers never see null; GetRolesForExport
        /// expects every element to be a TreeViewItem.
        /// </summary>
        private ObservableCollection<object> _selectedTreeItems;
        private ObservableCollection<TreeViewItem> _fullReports;
        private ObservableCollection<TreeViewItem> _factReports;
        private MainViewModel _mainViewModel;
        /// <summary>
        /// Starts empty, so CheckPath reports the tree path as missing until a folder is chosen;
        /// the table path starts as null and fails the same check.
        /// </summary>
        private string _exportFolderPathTree = string.Empty;
        /// <summary>
        /// True selects the builder's full tree; false selects the fact-value reports from
        /// GetFactValuesReportsForExport.
        /// </summary>
        private bool _isFullExport = true;
        private bool _useFormat = true;
        private bool _multipleFiles = false;
        private bool _exportWithDataOnly = false;
        /// <summary>
        /// Invoked by CancelCommand; SuccessAction is invoked by ExportCommand only after the
        /// folder check passes.
        /// </summary>
        private Action _rejectAction;
        private Action _successAction;
        private bool _tableIsActive = true;
        private bool _treeIsActive = false;
        #endregion Fields

        #region Properties
        public bool MultipleFiles
        {
            get { return _multipleFiles; }
            set
            {
                _multipleFiles = value;
                RaisePropertyChanged("MultipleFiles");
            }
        }

        public bool ExportWithDataOnly
        {
            get { return _exportWithDataOnly; }
            set
            {
                _exportWithDataOnly = value;
                RaisePropertyChanged("ExportWithDataOnly");
            }
        }

        /// <summary>
        /// Stored separately from TreeIsActive. CanExportCommandExecute and HasErrors read only
        /// this flag, while ExportCommandExecute reads only TreeIsActive to choose the folder.
        /// </summary>
        public bool TableIsActive
        {
            get { return _tableIsActive; }
            set
            {
                if (_tableIsActive != value)
                {
                    _tableIsActive = value;
                    RaisePropertyChanged("TableIsActive");
                    // Only the switch to false loads the tree; switching back to true keeps
                    // TreeReports as it was.
                    if (!_tableIsActive) SetTreeReports();
                }
            }
        }

        public bool TreeIsActive
        {
            get { return _treeIsActive; }
            set
            {
                if (_treeIsActive != value)
                {
                    _treeIsActive = value; 
                    RaisePropertyChanged("TreeIsActive");
                }
            }
        }
        #region Commands

        public System.Windows.Input.ICommand ExportCommand
        {
            // Created once and cached. Export is allowed only when the active mode has a selection
            // and its path passed validation.
            get { return _exportCommand ?? (_exportCommand = new RelayCommand(ExportCommandExecute, () => CanExportCommandExecute())); }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecute)); }
        }

        public System.Windows.Input.ICommand SelectTreeExportPathFolderCommand
        {
            get
            {
                return _selectTreeExportPathFolderCommand ??
                       (_selectTreeExportPathFolderCommand = new RelayCommand(SelectTreeExportePathFolderCommandExecute));
            }
        }

        public System.Windows.Input.ICommand SelectTableExportPathFolderCommand
        {
            get
            {
                return _selectTableExportPathFolderCommand ??
                       (_selectTableExportPathFolderCommand = new RelayCommand(SelectTableExportePathFolderCommandExecute));
            }
        }

        #endregion Commands
        public ObservableCollection<object> SelectedTreeItems
        {
            get
            {
                if (_selectedTreeItems == null)
                {
                    _selectedTreeItems = new ObservableCollection<object>();
                }
                return _selectedTreeItems;
            }
        }

        private RelayCommand _selectTreeExportPathFolderCommand;
        private RelayCommand _selectTableExportPathFolderCommand;
        private RelayCommand _exportCommand;
        private RelayCommand _cancelCommand;
        private ObservableCollection<object> _selectedTableItems;
        private ObservableCollection<TreeViewItem> _treeReports;
        private string _exportFolderPathTable;
        private TreeViewTaxonomyBuilder _excelExportBuilder;
        public ObservableCollection<object> SelectedTableItems
        {
            get
            {
                if (_selectedTableItems == null)
                {
                    _selectedTableItems = new ObservableCollection<object>();
                }
                return _selectedTableItems;
            }
        }

        /// <summary>
        /// One entry per taxonomy table, filled once in the constructor; SelectedTableItems holds
        /// entries taken from this collection.
        /// </summary>
        public ObservableCollection<XbrlReportRole> TableRoles { get; set; } 

        /// <summary>
        /// Is async void because it is started from property setters. Any failure, including one
        /// while building the builder, ends up in the catch below and leaves TreeReports unchanged.
        /// </summary>
        private async void SetTreeReports()
        {
            try
            {
                if (IsFullExport)
                {
                    // The builder may already come from MainViewModel through the constructor, in
                    // which case no background build happens.
                    if (_excelExportBuilder == null) await GetExcelExportBuilder();
                    _fullReports = _excelExportBuilder.TreeViewItems;
                    TreeReports = _fullReports;
                }
                else
                {
                    // Fact reports are computed once per builder and then cached here and in
                    // MainViewModel, so toggling IsFullExport back and forth does not recompute
                    // them.
                    if (_factReports == null)
                    {
                        if (_excelExportBuilder == null) await GetExcelExportBuilder();
                        await GetFactReports();
                    }
                    
                    // If GetFactReports failed, this holds the fallback it set, which is whatever
                    // _fullReports held at that moment.
                    TreeReports = _factReports;
                }
            }
            catch (Exception e)
            {
                _log.Write("Ошибка при подготовке данных для выгрузки в Excel", LogLevelEnum.Error, e);
            }
        }

        public ObservableCollection<TreeViewItem> TreeReports
        {
            get { return _treeReports; }
            set
            {
                _treeReports = value;
                RaisePropertyChanged("TreeReports");
            }
        }

        public bool UseFormat
        {
            get { return _useFormat; }
            set
            {
                if (_useFormat != value)
                {
                    _useFormat = value; 
                    RaisePropertyChanged("UseFormat");
                }
            }
        }

        /// <summary>
        /// Also raises ErrorDirectory so bindings that show the path error re-query it.
        /// </summary>
        public string ExportFolderPathTree
        {
            get { return _exportFolderPathTree; }
            set
            {
                _exportFolderPathTree = value;
                RaisePropertyChanged("ExportFolderPathTree");
                RaisePropertyChanged("ErrorDirectory");
            }
        }

        public string ExportFolderPathTable
        {
            get { return _exportFolderPathTable; }
            set
            {
                _exportFolderPathTable = value;
                RaisePropertyChanged("ExportFolderPathTable");
                RaisePropertyChanged("ErrorDirectory");
            }
        }

        /// <summary>
        /// Upper bound, in characters, that CheckPath applies to both export paths; it is fixed by
        /// the constructor.
        /// </summary>
        public int ExportFolderPathMaxLength
        {
            get;
            private set; 
        }

        public Action RejectAction
        {
            get { return _rejectAction; }
            set
            {
                _rejectAction = value;
                RaisePropertyChanged("RejectAction");
            }
        }

        public Action SuccessAction
        {
            get { return _successAction; }
            set
            {
                _successAction = value;
                RaisePropertyChanged("SuccessAction");
            }
        }

        /// <summary>
        /// The setter reloads the tree only while the tree mode is active; in table mode the new
        /// value is picked up the next time TableIsActive turns false.
        /// </summary>
        public bool IsFullExport
        {
            get
            {
                return _isFullExport;
            }
            set
            {
                if (_isFullExport != value)
                {
                    _isFullExport = value;
                    if (!_tableIsActive) SetTreeReports();
                    RaisePropertyChanged("IsFullExport");
                    RaisePropertyChanged("Reports");
                }
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// A builder and fact reports already cached on mainViewModel are reused, which avoids
        /// rebuilding them in SetTreeReports.
        /// </summary>
        public TaxonomyExportToExcelControlViewModel(MainViewModel mainViewModel, int exportFolderPathMaxLength)
        {
            _mainViewModel = mainViewModel;
            _excelExportBuilder = mainViewModel.ExcelExportBuilder;
            _factReports = mainViewModel.ExcelFactReports;
            ExportFolderPathMaxLength = exportFolderPathMaxLength;
            // Each ListTables tuple is passed to XbrlReportRole with its second item first and its
            // first item second.
            TableRoles = new ObservableCollection<XbrlReportRole>(_data.TaxonomyInfo.ListTables.Select(t => new XbrlReportRole(t.Item2, t.Item1)));
            // Preselects the table whose Role matches the main window's current table; no match
            // leaves the selection empty, and export stays disabled until the user picks one.
            if (mainViewModel.SelectedTable != null)
            {
                var table =
                    TableRoles.FirstOrDefault(p => p.Role == mainViewModel.SelectedTable.Role);
                if (table != null)
                {
                    SelectedTableItems.Add(table);
                }
            }
        }
        #endregion


        /// <summary>
        /// Set around the background work in GetExcelExportBuilder and GetFactReports; BusyContent
        /// carries the text shown while it is true.
        /// </summary>
        public bool IsBusy
        {
            get { return this._isBusy; }
            set
            {
                this._isBusy = value;
                this.RaisePropertyChanged("IsBusy");
            }
        }

        public string BusyContent
        {
            get { return this._busyContent; }
            set
            {
                this._busyContent = value;
                this.RaisePropertyChanged("BusyContent");
            }
        }

        private bool _isBusy = false;
        private string _busyContent = "";
        
        #region Methods

        #region Command methods
        private void SelectTreeExportePathFolderCommandExecute()
        {
            var fbd = new FolderBrowserDialog { ShowNewFolderButton = true };
            var res = fbd.ShowDialog();
            if (res == DialogResult.OK)
            {
                ExportFolderPathTree = fbd.SelectedPath;
            }
        }

        private void SelectTableExportePathFolderCommandExecute()
        {
            var fbd = new FolderBrowserDialog { ShowNewFolderButton = true };
            var res = fbd.ShowDialog();
            if (res == DialogResult.OK)
            {
                ExportFolderPathTable = fbd.SelectedPath;
            }
        }

        /// <summary>
        /// HasErrors reflects the flags last written by the indexer, so it is only as current as
        /// the most recent validation query for that path.
        /// </summary>
        private bool CanExportCommandExecute()
        {
            if (TableIsActive) return SelectedTableItems.Count > 0 && !HasErrors;
            return SelectedTreeItems.Count > 0 && !HasErrors;
        }

        /// <summary>
        /// Checks and prepares the target folder, then calls SuccessAction; no export work is done
        /// in this method.
        /// </summary>
        private void ExportCommandExecute()
        {
            var folderPath = ExportFolderPathTable;
            // The table path is the default. For example, with both mode flags false the table
            // path is still used, even though validation then follows the tree path.
            if(TreeIsActive) folderPath = ExportFolderPathTree;
            try
            {
                try
                {
                    // The three exceptions caught below each log, show a message and return
                    // without calling SuccessAction. Other exceptions, including any thrown by
                    // SuccessAction, fall to the outer catch.
                    DirectoryOperations.CheckExistsDirectory(folderPath, true);
                }
                catch (ArgumentException ex)
                {
                    Log.Logger.Log.Error(string.Format("Некорректный формат пути к папке выгрузки: {0}", ex.Message));
                    MessageBox.Show(   "Некорректный формат пути к папке выгрузки.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Logger.Log.Error(string.Format("Попытка выполнить несакционированную операцию. {0}", ex.Message));
                    MessageBox.Show(string.Format("Доступ к {0} запрещен.", folderPath), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                catch (DirectoryNotFoundException ex)
                {
                    Log.Logger.Log.Error(string.Format("Ошибка при попытке найти/создать директорию. {0} {1}", folderPath, ex.Message));
                    MessageBox.Show(string.Format("Не удалось создать директорию {0}. Нет доступа.", folderPath), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return; 
                }

                if (SuccessAction != null) SuccessAction();
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error(string.Format("Ошибка при выполнении выгрузки: {0}", ex.Message));
                MessageBox.Show("Ошибка при выполнении выгрузки. Подробности в файле лога.", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Exceptions from RejectAction are logged and shown instead of propagating to the command
        /// caller.
        /// </summary>
        private void CancelCommandExecute()
        {
            try
            {
                if (RejectAction != null) RejectAction();
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error(string.Format("Ошибка при отмене выгрузки: {0}", ex.Message));
                MessageBox.Show("Ошибка при отмене выгрузки. Подробности в файле лога.");
            }
        }

        #endregion Command methods

        /// <summary>
        /// Copies the tree selection into a typed list; an element that is not a TreeViewItem makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public List<TreeViewItem> GetRolesForExport()
        {
            var roles = new List<TreeViewItem>();
            if (SelectedTreeItems != null)
            {
                foreach (var item in SelectedTreeItems)
                {
                    roles.Add((TreeViewItem)item);
                }
            }
            return roles;
        }
        
        /// <summary>
        /// Exceptions are not caught here, so they propagate to SetTreeReports; the finally still
        /// clears the busy state.
        /// </summary>
        private async Task GetExcelExportBuilder()
        {
            try
            {
                IsBusy = true;
                BusyContent = "Подготовка данных для выгрузки в Excel...";
                // Builder construction and GetTreeViewItems(false) run on a task so the dialog
                // stays responsive while the taxonomy is processed.
                await Task.Factory.StartNew(() =>
                {
                    _excelExportBuilder = new TreeViewTaxonomyBuilder(_data.Package, _data.Package.XsdPointEntryName,
                        xm.ConfigFolderPath, xm.TaxonomyFolderPath);
                    var tvFull = _excelExportBuilder.GetTreeViewItems(false);
                });
                // Published only after the background work completes, so the main view model never
                // holds a half-built builder.
                _mainViewModel.ExcelExportBuilder = _excelExportBuilder;
            }
            finally
            {
                IsBusy = false;
                BusyContent = "";
            }
        }

        /// <summary>
        /// Unlike GetExcelExportBuilder, this method catches failures itself and substitutes the
        /// full reports, so the tree still gets a value.
        /// </summary>
        private async Task GetFactReports()
        {
            try
            {
                IsBusy = true;
                BusyContent = "Подготовка данных для выгрузки в Excel...";
                // The fact reports are computed from the builder on a background task;
                // _excelExportBuilder must be set before this call, which SetTreeReports ensures.
                await Task.Factory.StartNew(() => _factReports = _excelExportBuilder.GetFactValuesReportsForExport());
                _mainViewModel.ExcelFactReports = _factReports;
            }
            catch (Exception e)
            {
                _log.Write("Ошибка при подготовке данных для выгрузки в Excel", LogLevelEnum.Error, e);
                // _fullReports is set only when the full mode has been shown, so without that this
                // fallback is null.
                _factReports = _fullReports;
            }
            finally
            {
                IsBusy = false;
                BusyContent = "";
            }
        }

        /// <summary>
        /// Returns an empty string when the path is valid, otherwise the message for the first
        /// failing check, in this order: missing path, then length, then forbidden character. For
        /// example, with a limit of 248, a 300-character path reports 248 and 300 and skips the
        /// character check.
        /// </summary>
        private string CheckPath(string path)
        {
            var error = "";
            if (string.IsNullOrWhiteSpace(path))
            {
                error = "Должен быть указан путь к директории выгрузки.";
            }
            else
            {
                if (path.Length > ExportFolderPathMaxLength)
                {
                    error = string.Format("Превышена допустимая длина пути к директории выгрузки. Допустимая длина {0}. Текущая длина {1}.", ExportFolderPathMaxLength, path.Length);
                }
                else
                {
                    char disallowedChar;
                    // On failure, the offending character comes back through the out parameter and
                    // is put into the message.
                    if (!DirectoryOperations.CheckingDirectoryPathForForbiddenCharacters(path, out disallowedChar))
                    {
                        error = string.Format("Путь к директории выгрузки содержит {0}.", disallowedChar);
                    }
                }
            }

            return error;
        }

        #region Implementation IDataErrorInfo
        /// <summary>
        /// Validates only the two known path names and updates the matching HasErrorDirectory flag
        /// as a side effect; any other name returns an empty string and leaves both flags
        /// unchanged.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var result = string.Empty;
                switch (columnName)
                {
                    case "ExportFolderPathTree":
                        result = CheckPath(ExportFolderPathTree);
                        HasErrorDirectoryTree = !string.IsNullOrEmpty(result);
                        break;
                    case "ExportFolderPathTable":
                        result = CheckPath(ExportFolderPathTable);
                        HasErrorDirectoryTable = !string.IsNullOrEmpty(result);
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Получает ошибку проверки ExportFolderPath
        /// </summary>
        public string Error
        {
            get { return this[string.Empty]; }
        }

        /// <summary>
        /// Получает ошибку проверки ExportFolderPath
        /// </summary>
        public string ErrorDirectory
        {
            get { return this["ExportFolderPath"]; }
        }

        public bool HasErrorDirectoryTree { get; set; }
        public bool HasErrorDirectoryTable { get; set; }
        /// <summary>
        /// Chooses the flag for the active mode by TableIsActive, matching the choice in
        /// CanExportCommandExecute.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                if (TableIsActive) return HasErrorDirectoryTable;
                return HasErrorDirectoryTree;
            }
        }

        #endregion Implementation IDataErrorInfo

        #endregion Methods

        #region Юзлес
        /// <summary>
        /// Synchronous variant of the builder creation in GetExcelExportBuilder, without the busy
        /// indicator or publishing the builder to MainViewModel.
        /// </summary>
        private void BuildExcelExportBuilder()
        {

            _excelExportBuilder = new TreeViewTaxonomyBuilder(_data.Package, this._data.Package.XsdPointEntryName, this.xm.ConfigFolderPath, this.xm.TaxonomyFolderPath);
            var tvFull = _excelExportBuilder.GetTreeViewItems(false);
        }

        /// <summary>
        /// Получает Карточки отчётов (деревья значений фактов для выбранных ролей)
        /// </summary>
        private void LoadFactReports()
        {
            // Runs on the calling thread, without the busy flag, the error fallback or the
            // MainViewModel caching that GetFactReports adds.
            _factReports = _excelExportBuilder.GetFactValuesReportsForExport();
        }
        #endregion
    }
}
